/*
 * Checks the per-device service the controller runs for a device added online from a simulated
 * unit. AddConnected identifies the unit by address, adds it as the online search does, records
 * the device's status events under a lock, and waits until the device is connected. The tests then
 * take the unit down or cancel a read, and check the status, the result and the recorded events.
 */
using ConfigurationEditor.Application.Controllers;
using ConfigurationEditor.Application.Domain;
using ConfigurationEditor.DeviceCommunication;

namespace ConfigurationEditor.Tests;

public sealed class DeviceServiceTests : IDisposable
{
    private readonly Host _host = new();
    /// <summary>
    /// The event handler and Events both lock this list, since events can arrive while a test reads
    /// it.
    /// </summary>
    private readonly List<(DeviceEvent Event, DeviceParameters? Data)> _events = [];

    private DeviceController Controller => _host.Controller;

    /// <summary>Adds the unit at the address as the online search does, and waits until it is connected.</summary>
    private async Task<DeviceAggregate> AddConnected(string ipAddress)
    {
        var info = await _host.Devices.IdentifyTcpDeviceAsync(ipAddress, CancellationToken.None);
        await Controller.AddOnlineDevices([info]);
        // The handler is attached only after adding and filters by the device's id, so events
        // raised inside AddOnlineDevices are not recorded.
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

    [Fact]
    public async Task AConnectedDeviceGoesOfflineWhenItsUnitStopsAnswering()
    {
        var device = await AddConnected("127.0.0.11");
        Assert.True(Controller.GetDeviceService(device.ComponentUId)!.PingActive);

        // A DownUntil of DateTime.MaxValue keeps the simulated unit silent for the rest of the
        // test, so pinging must report the device offline.
        _host.Devices.Units.Single(u => u.Address == "127.0.0.11").DownUntil = DateTime.MaxValue;

        // Exactly one DeviceOffline event is expected for the silent unit.
        await Host.Until(() => Events(DeviceEvent.DeviceOffline).Count == 1);
        Assert.Equal(DeviceOnlineStatus.Offline, Controller.GetDeviceService(device.ComponentUId)!.OnlineStatus);
    }

    [Fact]
    public async Task ACancelledReadEndsAsCancelledAndDeliversNothing()
    {
        var device = await AddConnected("127.0.0.11");
        using var cancel = new CancellationTokenSource();

        var reading = Controller.ReadDeviceConfigAsync(device.ComponentUId, cancel.Token);
        // Cancelling right after the read starts gives a Cancelled result with null data, not an
        // exception.
        cancel.Cancel();
        var (result, data) = await reading;

        Assert.Equal((OperationResult.Cancelled, null), (result, data));
        Assert.Empty(Events(DeviceEvent.WriteSuccess));
    }

    /// <summary>
    /// Disposes the module after each test.
    /// </summary>
    public void Dispose() => _host.Dispose();
}
