using ConfigurationEditor.DeviceCommunication;

namespace ConfigurationEditor.Application.Services;

/// <summary>
/// Загрузка конфигурации (параметров) с найденного устройства.
/// </summary>
public interface IGetDeviceConfigService
{
    Task<DeviceParameters?> GetUsbDeviceConfigAsync(string port, CancellationToken ct);

    Task<DeviceParameters?> GetTcpDeviceConfigAsync(string ipAddress, CancellationToken ct);
}
