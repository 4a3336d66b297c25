// Stand-in for the physical devices (not this project's code): units listed in simulated-devices.json
// answer in process, with no network traffic, from the parameter file each one runs, and keep the values
// written to them while the program runs.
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

    /// <summary>
    /// A rebooting unit does not answer until then.
    /// </summary>
    [JsonIgnore]
    public DateTime DownUntil { get; set; }

    [JsonIgnore]
    public int MeasurementCount { get; set; }

    public bool WaitsForAddress => Connection == ConnectionType.Tcp && Address.Length == 0;

    public static string Key(Parameter parameter) => $"{parameter.ModbusInfo.Address}:{parameter.Name}";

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
    private static readonly TimeSpan RebootTime = TimeSpan.FromSeconds(1.5);

    public SimulatedDevices(string settingsFile)
    {
        var options = new JsonSerializerOptions(JsonSerializerDefaults.Web) { Converters = { new JsonStringEnumConverter() } };
        Units = JsonSerializer.Deserialize<Settings>(File.ReadAllText(settingsFile), options)!.Units;
        foreach (var unit in Units)
        {
            var file = Path.Combine(Path.GetDirectoryName(settingsFile)!, unit.ParameterFile);
            unit.Configuration = DeviceParameters.FromJson(File.ReadAllText(file))!;
            foreach (var parameter in unit.Configuration.AllParameters())
                parameter.DeviceValue ??= parameter.DefaultValue;
        }
    }

    public List<SimulatedUnit> Units { get; }

    public async Task<IReadOnlyList<DeviceInfo>> IdentifyUsbDevicesAsync(CancellationToken ct)
    {
        await Task.Delay(AnswerDelay, ct);
        return Units.Where(u => u.Connection == ConnectionType.Usb && u.DownUntil <= DateTime.UtcNow).Select(u => u.Identify()).ToList();
    }

    public async Task<DeviceInfo?> IdentifyTcpDeviceAsync(string ipAddress, CancellationToken ct)
        => (await Answering(ConnectionType.Tcp, ipAddress, ct))?.Identify();

    public async Task<DeviceParameters?> ReadConfigurationAsync(ConnectionType connectionType, string address, CancellationToken ct)
        => (await Answering(connectionType, address, ct))?.Configuration.DeepCopy();

    public async Task<bool> WriteValuesAsync(ConnectionType connectionType, string address, IReadOnlyList<Parameter> parameters, CancellationToken ct)
    {
        var unit = await Answering(connectionType, address, ct);
        if (unit is null)
            return false;

        var written = parameters.ToDictionary(SimulatedUnit.Key);
        foreach (var parameter in unit.Configuration.AllParameters().Where(p => written.ContainsKey(SimulatedUnit.Key(p))))
            parameter.DeviceValue = written[SimulatedUnit.Key(parameter)].PreparedValue;
        return true;
    }

    public async Task<bool> RebootAsync(ConnectionType connectionType, string address, CancellationToken ct)
    {
        var unit = await Answering(connectionType, address, ct);
        if (unit is not null)
            unit.DownUntil = DateTime.UtcNow + RebootTime;
        return unit is not null;
    }

    public async Task<bool> PingAsync(ConnectionType connectionType, string address, CancellationToken ct)
        => await Answering(connectionType, address, ct) is not null;

    /// <summary>
    /// The unit's read-only numbers: a running-hours counter and a board temperature that move on
    /// with every reading.
    /// </summary>
    public async Task<DeviceParameters?> ReadMeasurementsAsync(ConnectionType connectionType, string address, CancellationToken ct)
    {
        var unit = await Answering(connectionType, address, ct);
        if (unit is null)
            return null;

        var count = ++unit.MeasurementCount;
        var measured = unit.Configuration.AllParameters()
            .Where(p => p.AccessRights == AccessRights.Read && p is UnsignedParameter or FloatParameter).ToList();
        foreach (var parameter in measured)
            parameter.DeviceValue = parameter is UnsignedParameter ? $"{1000 + count}" : $"{36 + count % 10 * 0.1:0.0}";
        return new DeviceParameters
        {
            DeviceName = unit.Configuration.DeviceName,
            FirmwareVersion = unit.Configuration.FirmwareVersion,
            Catalogues = [new ParameterCatalogue { Parameters = measured.Select(DeviceParameters.DeepCopy).ToList() }]
        };
    }

    private SimulatedUnit? Find(ConnectionType connectionType, string address)
        => Units.FirstOrDefault(u => u.Connection == connectionType && u.Address.Length > 0 && u.Address == address
                                     && u.DownUntil <= DateTime.UtcNow);

    private async Task<SimulatedUnit?> Answering(ConnectionType connectionType, string address, CancellationToken ct)
    {
        var unit = Find(connectionType, address);
        await Task.Delay(unit is null ? NoAnswerDelay : AnswerDelay, ct);
        return unit;
    }

    private record Settings(List<SimulatedUnit> Units);
}
