namespace ConfigurationEditor.Messages.Messages;

/// <summary>
/// Модуль добавил устройство в проект.
/// </summary>
public record DeviceComponentAddedMessage(Guid ComponentUId, string DeviceName, string FactoryName);
