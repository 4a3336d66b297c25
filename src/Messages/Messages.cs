namespace ConfigurationEditor.Messages.Messages;

/// <summary>
/// Модуль добавил устройство в проект.
/// </summary>
public record DeviceComponentAddedMessage(Guid ComponentUId, string DeviceName, string FactoryName);

/// <summary>
/// Изменилось состояние подготовленных к записи значений устройства.
/// </summary>
public record PreparedValuesChangedMessage(Guid ComponentUId, ConfigurationEditor.Application.Domain.PreparedValuesState State);
