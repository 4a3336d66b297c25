using MessageBus;

namespace ConfigurationEditor.Messages.Commands;

/// <summary>
/// Добавить в проект новое устройство без конфигурации под идентификатором CorrelationId.
/// </summary>
public class AddNewDeviceCommand : BusMessage
{
    public string DeviceName { get; init; } = string.Empty;
}

/// <summary>
/// Открыть устройство из файла параметров (*.prg) под идентификатором CorrelationId.
/// </summary>
public class OpenDeviceFromFileCommand : BusMessage
{
    public string FilePath { get; init; } = string.Empty;
}

/// <summary>
/// Закрыть проект: убрать все устройства.
/// </summary>
public class ResetCommand : BusMessage;

public class SaveDeviceCommand : BusMessage;

public class RemoveDeviceCommand : BusMessage;

public class RollbackChangesCommand : BusMessage;
