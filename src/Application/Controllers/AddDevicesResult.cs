using ConfigurationEditor.DeviceCommunication;

namespace ConfigurationEditor.Application.Controllers;

/// <summary>
/// Итог добавления устройств: какие из них уже были в проекте.
/// </summary>
public record AddDevicesResult(IReadOnlyList<DeviceInfo> AlreadyExisted);
