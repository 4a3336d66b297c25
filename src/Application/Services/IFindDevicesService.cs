using ConfigurationEditor.DeviceCommunication;

namespace ConfigurationEditor.Application.Services;

/// <summary>
/// Поиск устройств, подключённых к компьютеру или доступных в сети.
/// </summary>
public interface IFindDevicesService
{
    Task<IReadOnlyList<DeviceInfo>> FindUsbDevicesAsync(CancellationToken ct);

    Task<IReadOnlyList<DeviceInfo>> FindTcpDeviceAsync(string ipAddress, CancellationToken ct);
}
