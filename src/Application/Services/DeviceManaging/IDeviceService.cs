using ConfigurationEditor.Application.Domain;
using ConfigurationEditor.Application.Services.DeviceOperations;

namespace ConfigurationEditor.Application.Services.DeviceManaging;

/// <summary>
/// Связь с физическим устройством, к которому подключено устройство проекта.
/// </summary>
public interface IDeviceService
{
    DeviceOnlineStatus OnlineStatus { get; }

    /// <summary>
    /// Связь с устройством проверяется.
    /// </summary>
    bool PingActive { get; }

    /// <summary>
    /// Операция этого вида ждёт очереди или выполняется.
    /// </summary>
    bool IsOperationScheduled(DeviceOperationType operationType);

    void StopPolling();
}
