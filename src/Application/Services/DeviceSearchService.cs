using ConfigurationEditor.DeviceCommunication;

namespace ConfigurationEditor.Application.Services;

/// <summary>
/// Поиск устройств и загрузка их конфигурации через доступ к устройствам.
/// </summary>
public class DeviceSearchService(IDeviceGateway gateway) : IFindDevicesService, IGetDeviceConfigService
{
    public Task<IReadOnlyList<DeviceInfo>> FindUsbDevicesAsync(CancellationToken ct) => gateway.IdentifyUsbDevicesAsync(ct);

    public async Task<IReadOnlyList<DeviceInfo>> FindTcpDeviceAsync(string ipAddress, CancellationToken ct)
        => await gateway.IdentifyTcpDeviceAsync(ipAddress, ct) is { } device ? [device] : [];

    public Task<DeviceParameters?> GetUsbDeviceConfigAsync(string port, CancellationToken ct)
        => gateway.ReadConfigurationAsync(ConnectionType.Usb, port, ct);

    public Task<DeviceParameters?> GetTcpDeviceConfigAsync(string ipAddress, CancellationToken ct)
        => gateway.ReadConfigurationAsync(ConnectionType.Tcp, ipAddress, ct);
}
