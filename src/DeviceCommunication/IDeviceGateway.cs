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
    /// Конфигурация устройства с текущими значениями параметров (DeviceValue), или null, если по
    /// адресу никто не ответил.
    /// </summary>
    Task<DeviceParameters?> ReadConfigurationAsync(ConnectionType connectionType, string address, CancellationToken ct);

    /// <summary>
    /// Записывает подготовленные значения параметров (PreparedValue) в устройство.
    /// </summary>
    Task<bool> WriteValuesAsync(ConnectionType connectionType, string address, IReadOnlyList<Parameter> parameters, CancellationToken ct);

    /// <summary>
    /// Перезагружает устройство; пока оно загружается, оно не отвечает.
    /// </summary>
    Task<bool> RebootAsync(ConnectionType connectionType, string address, CancellationToken ct);

    /// <summary>
    /// Отвечает ли устройство по адресу.
    /// </summary>
    Task<bool> PingAsync(ConnectionType connectionType, string address, CancellationToken ct);

    /// <summary>
    /// Текущие измерения устройства: его параметры только для чтения, или null без ответа.
    /// </summary>
    Task<DeviceParameters?> ReadMeasurementsAsync(ConnectionType connectionType, string address, CancellationToken ct);
}
