namespace ConfigurationEditor.DeviceCommunication;

/// <summary>
/// Доступ к физическим устройствам: через него службы модуля опознают устройство и читают его данные.
/// Адрес устройства — IP-адрес для TCP и имя порта для USB.
/// </summary>
public interface IDeviceGateway
{
    /// <summary>
    /// Устройства, которые ответили на USB-портах компьютера.
    /// </summary>
    Task<IReadOnlyList<DeviceInfo>> IdentifyUsbDevicesAsync(CancellationToken ct);

    /// <summary>
    /// Устройство, которое ответило по IP-адресу, или null.
    /// </summary>
    Task<DeviceInfo?> IdentifyTcpDeviceAsync(string ipAddress, CancellationToken ct);

    /// <summary>
    /// Конфигурация устройства, или null, если по адресу никто не ответил.
    /// </summary>
    Task<DeviceParameters?> ReadConfigurationAsync(ConnectionType connectionType, string address, CancellationToken ct);
}
