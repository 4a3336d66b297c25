/*
 * Holds one project device: its identity, its connection settings and its parameters. GetSnapshot
 * makes an independent copy by cloning the fields and deep copying the algorithm and the
 * parameters. RestoreFrom copies such a snapshot back field by field, and CompareWith compares the
 * JSON renderings of the fields that describe the content. DeviceController uses these to save and
 * roll back.
 */
using System.Text.Json;
using ConfigurationEditor.DeviceCommunication;

namespace ConfigurationEditor.Application.Domain;

/// <summary>
/// Устройство проекта: что это за устройство, как к нему подключаться и его параметры.
/// </summary>
public class DeviceAggregate : IAggregate, IDisposable
{
    public DeviceAggregate(Guid componentUId, string instanceName)
    {
        ComponentUId = componentUId;
        InstanceName = instanceName;
    }

    public Guid ComponentUId { get; }

    public string InstanceName { get; set; }

    public string Name { get; set; } = string.Empty;

    public string FirmwareVersion { get; set; } = string.Empty;

    public string FactoryNumber { get; set; } = string.Empty;

    public Algorithm Algorithm { get; set; } = new();

    public ConnectionType ConnectionType { get; set; }

    public string IpAddress { get; set; } = string.Empty;

    public string SerialPort { get; set; } = string.Empty;

    public DeviceParameters? Parameters { get; set; }

    /// <summary>
    /// Конфигурация устройства ещё не загружена: параметров нет.
    /// </summary>
    public bool IncompleteData => Parameters is null;

    /// <summary>
    /// Устройство подключено и готово к работе.
    /// </summary>
    public bool IsReady { get; set; }

    public string GetFactoryName() => Name;

    /// <summary>
    /// Заполняет устройство сведениями, полученными от физического устройства.
    /// </summary>
    public void FillWithDeviceInfo(DeviceInfo info)
    {
        Name = info.Name;
        FirmwareVersion = info.FirmwareVersion;
        FactoryNumber = info.FactoryNumber;
        Algorithm = info.Algorithm;
        ConnectionType = info.ConnectionType;
        IpAddress = info.IpAddress;
        // The serial port is taken from the Id only for USB; for other connection types the old
        // value is kept.
        SerialPort = info.ConnectionType == ConnectionType.Usb ? info.Id : SerialPort;
        // Parameters already present are kept when the device info brings none.
        Parameters = info.Parameters ?? Parameters;
    }

    public static Parameter DeepCopyParameter(Parameter parameter) => DeviceParameters.DeepCopy(parameter);

    public IAggregate GetSnapshot()
    {
        // MemberwiseClone copies strings and value fields. The algorithm, via a JSON round trip,
        // and the parameters are replaced by copies so the snapshot does not share them with the
        // live device.
        var snapshot = (DeviceAggregate)MemberwiseClone();
        snapshot.Algorithm = JsonSerializer.Deserialize<Algorithm>(JsonSerializer.Serialize(Algorithm))!;
        snapshot.Parameters = Parameters?.DeepCopy();
        return snapshot;
    }

    /// <summary>
    /// Only the fields in ToJson are compared. ComponentUId and IsReady are left out, so devices
    /// that differ only in these compare equal.
    /// </summary>
    public bool CompareWith(IAggregate other)
        => other is DeviceAggregate device && ToJson(device) == ToJson(this);

    /// <summary>
    /// Восстанавливает содержимое из копии, сделанной GetSnapshot.
    /// </summary>
    public void RestoreFrom(DeviceAggregate snapshot)
    {
        // Copying the snapshot first keeps the live device from sharing objects with the stored
        // snapshot. ComponentUId and IsReady are not restored.
        var copy = (DeviceAggregate)snapshot.GetSnapshot();
        (InstanceName, Name, FirmwareVersion, FactoryNumber, Algorithm) =
            (copy.InstanceName, copy.Name, copy.FirmwareVersion, copy.FactoryNumber, copy.Algorithm);
        (ConnectionType, IpAddress, SerialPort, Parameters) = (copy.ConnectionType, copy.IpAddress, copy.SerialPort, copy.Parameters);
    }

    public void Dispose()
    {
    }

    /// <summary>
    /// The parameters are included as their own JSON string, so they are compared as text.
    /// </summary>
    private static string ToJson(DeviceAggregate device) => JsonSerializer.Serialize(new
    {
        device.InstanceName, device.Name, device.FirmwareVersion, device.FactoryNumber, device.Algorithm,
        device.ConnectionType, device.IpAddress, device.SerialPort, Parameters = device.Parameters?.ToJson()
    });
}
