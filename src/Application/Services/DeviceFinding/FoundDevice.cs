/*
 * Pairs the information on one found device with the service that reads its configuration.
 * LoadParametersAsync asks by the Id for USB devices and by the IP address otherwise.
 */
using ConfigurationEditor.DeviceCommunication;

namespace ConfigurationEditor.Application.Services.DeviceFinding;

/// <summary>
/// Найденное устройство; его конфигурация загружается по запросу.
/// </summary>
public record FoundDevice(DeviceInfo Info, IGetDeviceConfigService ConfigService)
{
    public Task<DeviceParameters?> LoadParametersAsync(CancellationToken ct)
        => Info.ConnectionType == ConnectionType.Usb
            ? ConfigService.GetUsbDeviceConfigAsync(Info.Id, ct)
            : ConfigService.GetTcpDeviceConfigAsync(Info.IpAddress, ct);
}
