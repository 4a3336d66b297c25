// Stand-in for the physical devices (not this project's code): units listed in simulated-devices.json
// answer in process, with no network traffic, from the parameter file each one runs.
using System.Text.Json;
using System.Text.Json.Serialization;
using ConfigurationEditor.DeviceCommunication;

namespace DeviceSimulator;

/// <summary>
/// One simulated unit: where it answers, its factory number and the parameter file it runs.
/// A TCP unit with an empty address waits for one from the DHCP server.
/// </summary>
public class SimulatedUnit
{
    public ConnectionType Connection { get; set; }

    public string Address { get; set; } = string.Empty;

    public string FactoryNumber { get; set; } = string.Empty;

    public string ParameterFile { get; set; } = string.Empty;

    [JsonIgnore]
    public DeviceParameters Configuration { get; set; } = new();

    public bool WaitsForAddress => Connection == ConnectionType.Tcp && Address.Length == 0;

    public DeviceInfo Identify() => new()
    {
        Name = Configuration.DeviceName,
        FirmwareVersion = Configuration.FirmwareVersion,
        Algorithm = Configuration.DeepCopy().Algorithm,
        FactoryNumber = FactoryNumber,
        ConnectionType = Connection,
        Id = Address,
        IpAddress = Connection == ConnectionType.Tcp ? Address : string.Empty
    };
}

/// <summary>
/// The simulated units behind the device contract. An answering unit replies after a short delay,
/// an address where nobody answers times out sooner.
/// </summary>
public class SimulatedDevices : IDeviceGateway
{
    private static readonly TimeSpan AnswerDelay = TimeSpan.FromMilliseconds(250);
    private static readonly TimeSpan NoAnswerDelay = TimeSpan.FromMilliseconds(40);

    public SimulatedDevices(string settingsFile)
    {
        var options = new JsonSerializerOptions(JsonSerializerDefaults.Web) { Converters = { new JsonStringEnumConverter() } };
        Units = JsonSerializer.Deserialize<Settings>(File.ReadAllText(settingsFile), options)!.Units;
        foreach (var unit in Units)
        {
            var file = Path.Combine(Path.GetDirectoryName(settingsFile)!, unit.ParameterFile);
            unit.Configuration = DeviceParameters.FromJson(File.ReadAllText(file))!;
        }
    }

    public List<SimulatedUnit> Units { get; }

    public async Task<IReadOnlyList<DeviceInfo>> IdentifyUsbDevicesAsync(CancellationToken ct)
    {
        await Task.Delay(AnswerDelay, ct);
        return Units.Where(u => u.Connection == ConnectionType.Usb).Select(u => u.Identify()).ToList();
    }

    public async Task<DeviceInfo?> IdentifyTcpDeviceAsync(string ipAddress, CancellationToken ct)
    {
        var unit = Find(ConnectionType.Tcp, ipAddress);
        await Task.Delay(unit is null ? NoAnswerDelay : AnswerDelay, ct);
        return unit?.Identify();
    }

    public async Task<DeviceParameters?> ReadConfigurationAsync(ConnectionType connectionType, string address, CancellationToken ct)
    {
        var unit = Find(connectionType, address);
        await Task.Delay(unit is null ? NoAnswerDelay : AnswerDelay, ct);
        return unit?.Configuration.DeepCopy();
    }

    private SimulatedUnit? Find(ConnectionType connectionType, string address)
        => Units.FirstOrDefault(u => u.Connection == connectionType && u.Address.Length > 0 && u.Address == address);

    private record Settings(List<SimulatedUnit> Units);
}
