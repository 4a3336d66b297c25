using ConfigurationEditor.Application.Controllers;
using ConfigurationEditor.Application.Domain;
using ConfigurationEditor.Application.Services.DeviceOperations;
using ConfigurationEditor.DeviceCommunication;
using ConfigurationEditor.Messages.Messages;

namespace ConfigurationEditor.Tests;

public sealed class DeviceServiceTests : IDisposable
{
    private readonly Host _host = new();
    private readonly List<(DeviceEvent Event, DeviceParameters? Data)> _events = [];

    private DeviceController Controller => _host.Controller;

    /// <summary>Adds the unit at the address as the online search does, and waits until it is connected.</summary>
    private async Task<DeviceAggregate> AddConnected(string ipAddress)
    {
        var info = await _host.Devices.IdentifyTcpDeviceAsync(ipAddress, CancellationToken.None);
        await Controller.AddOnlineDevices([info]);
        var device = Controller.FindDevice(info!.FactoryNumber)!;
        Controller.DeviceStatusChanged += (id, e, data) =>
        {
            if (id == device.ComponentUId) lock (_events) _events.Add((e, data));
        };
        await Host.Until(() => Controller.GetDeviceService(device.ComponentUId)?.OnlineStatus == DeviceOnlineStatus.Connected);
        return device;
    }

    private List<(DeviceEvent Event, DeviceParameters? Data)> Events(DeviceEvent deviceEvent)
    {
        lock (_events) return _events.Where(e => e.Event == deviceEvent).ToList();
    }

    private static string? Value(DeviceParameters data, string name) => data.AllParameters().Single(p => p.Name == name).DeviceValue as string;

    [Fact]
    public async Task AConnectedDeviceGoesOfflineWhenItsUnitStopsAnswering()
    {
        var device = await AddConnected("127.0.0.11");
        Assert.True(Controller.GetDeviceService(device.ComponentUId)!.PingActive);

        _host.Devices.Units.Single(u => u.Address == "127.0.0.11").DownUntil = DateTime.MaxValue;

        await Host.Until(() => Events(DeviceEvent.DeviceOffline).Count == 1);
        Assert.Equal(DeviceOnlineStatus.Offline, Controller.GetDeviceService(device.ComponentUId)!.OnlineStatus);
    }

    [Fact]
    public async Task WrittenValuesAreKeptByTheUnitAndReadBack()
    {
        var device = await AddConnected("127.0.0.11");
        var setpoint = DeviceParameters.DeepCopy(device.Parameters!.AllParameters().Single(p => p.Name == "Уставка"));
        setpoint.PreparedValue = "42.5";

        Assert.Equal(OperationResult.Success, await Controller.WriteDeviceParametersAsync(device.ComponentUId, [setpoint]));
        var (result, data) = await Controller.ReadDeviceParametersAsync(device.ComponentUId, [setpoint]);

        Assert.Equal(OperationResult.Success, result);
        Assert.Equal("42.5", Value(data!, "Уставка"));
        Assert.Equal("42.5", Value(Events(DeviceEvent.WriteSuccess).First().Data!, "Уставка"));
    }

    [Fact]
    public async Task ACancelledReadEndsAsCancelledAndDeliversNothing()
    {
        var device = await AddConnected("127.0.0.11");
        using var cancel = new CancellationTokenSource(TimeSpan.FromMilliseconds(50));

        var (result, data) = await Controller.ReadDeviceConfigAsync(device.ComponentUId, cancel.Token);

        Assert.Equal((OperationResult.Cancelled, null), (result, data));
        Assert.Empty(Events(DeviceEvent.WriteSuccess));
    }

    [Fact]
    public async Task PollingDeliversMeasurementsThatChangeUntilItStops()
    {
        var device = await AddConnected("127.0.0.11");

        await Controller.StartPolling(device.ComponentUId);
        await Host.Until(() => Events(DeviceEvent.MeasurementsReceived).Count >= 2);
        await Controller.StopPolling(device.ComponentUId);

        var measurements = Events(DeviceEvent.MeasurementsReceived);
        Assert.NotEqual(Value(measurements[0].Data!, "Наработка"), Value(measurements[1].Data!, "Наработка"));
        await Task.Delay(1500);
        Assert.InRange(Events(DeviceEvent.MeasurementsReceived).Count, measurements.Count, measurements.Count + 1);
    }

    [Fact]
    public async Task ADeviceAddedWithoutConfigurationLoadsItFromItsUnit()
    {
        var device = await AddConnected("127.0.0.13");
        Assert.True(device.IncompleteData);

        var loading = Controller.LoadDeviceConfigAsync(device.ComponentUId, CancellationToken.None);
        Assert.True(Controller.GetDeviceService(device.ComponentUId)!.IsOperationScheduled(DeviceOperationType.ConfigurationLoading));

        Assert.Equal(OperationResult.Success, (await loading).Result);
        Assert.Equal("Модуль вывода МВЫ-4", device.Parameters!.DeviceName);
        Assert.Equal([DeviceEvent.ConfigurationLoadingStarted, DeviceEvent.ConfigurationLoadingCompleted],
            _events.Select(e => e.Event).Where(e => e is DeviceEvent.ConfigurationLoadingStarted or DeviceEvent.ConfigurationLoadingCompleted));
    }

    [Fact]
    public async Task ThePreparedValuesStateReachesTheEditorsBus()
    {
        var id = Guid.NewGuid();

        await Controller.BroadcastPreparedValuesChangedAsync(id, PreparedValuesState.WithInvalid);

        Assert.Contains(new PreparedValuesChangedMessage(id, PreparedValuesState.WithInvalid), _host.Bus.Items);
    }

    public void Dispose() => _host.Dispose();
}
