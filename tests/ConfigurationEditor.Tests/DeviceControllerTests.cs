/*
 * Exercises the device controller directly, without the message bus, over the catalogue in the
 * Devices folder of the test output. Each test opens the regulator's catalogue file as a new
 * project device. The tests then check snapshots, save and rollback with the events the controller
 * raises, deep copies of parameters, and how a catalogue template is matched to a device.
 */
using Avalonia.Headless.XUnit;
using ConfigurationEditor.Application.Controllers;
using ConfigurationEditor.Application.Domain;
using ConfigurationEditor.Application.Services.DeviceOfflineInfo;
using ConfigurationEditor.DeviceCommunication;
using ConfigurationEditor.Messages.Commands;
using DeviceSimulator;

namespace ConfigurationEditor.Tests;

public class DeviceControllerTests
{
    /// <summary>
    /// One catalogue service instance is shared by every test in the class.
    /// </summary>
    private static readonly DeviceOfflineInfoService Catalogue = new(Path.Combine(AppContext.BaseDirectory, "Devices"));

    /// <summary>
    /// The recorder takes what the controller sends on. The simulated devices come from the same
    /// JSON file the host uses.
    /// </summary>
    private readonly DeviceController _controller = new(Catalogue, new Recorder<object>(),
        new SimulatedDevices(Path.Combine(AppContext.BaseDirectory, "simulated-devices.json")));

    /// <summary>
    /// Opens version 1.0 of the regulator under a fresh id and casts what Find returns to the
    /// aggregate, since the tests need its parameters and snapshot methods.
    /// </summary>
    private DeviceAggregate OpenRegulator()
    {
        var id = Guid.NewGuid();
        _controller.Open(new OpenDeviceFromFileCommand { CorrelationId = id, FilePath = Host.CatalogueFile("Регуляторы", "Регулятор РТ-10", "1.0") });
        return (DeviceAggregate)_controller.Find(id)!;
    }

    /// <summary>
    /// Single throws unless the file holds exactly one parameter named Уставка.
    /// </summary>
    private static Parameter Setpoint(DeviceAggregate device) => device.Parameters!.AllParameters().Single(p => p.Name == "Уставка");

    [Fact]
    public void ASnapshotStaysApartFromTheDeviceAndComparesByContent()
    {
        var device = OpenRegulator();
        var snapshot = device.GetSnapshot();
        Assert.True(device.CompareWith(snapshot));

        // Editing the device after taking the snapshot must not reach the snapshot, whose setpoint
        // keeps no prepared value.
        Setpoint(device).PreparedValue = "30";

        Assert.False(device.CompareWith(snapshot));
        Assert.Null(Setpoint((DeviceAggregate)snapshot).PreparedValue);
    }

    [Fact]
    public void RollbackReturnsToTheLastSaveAndReloadsTheEditor()
    {
        var device = OpenRegulator();
        var loaded = new List<Guid>();
        _controller.ComponentLoaded += loaded.Add;
        var updated = new List<Guid>();
        // Only Updated events are kept, so the test can check that exactly one was raised.
        _controller.DeviceStatusChanged += (id, e, _) => { if (e == DeviceEvent.Updated) updated.Add(id); };

        Setpoint(device).PreparedValue = "30";
        _controller.Save(device.ComponentUId);
        Setpoint(device).PreparedValue = "40";
        device.InstanceName = "Котёл";
        // Rollback returns to the state of the last Save. The prepared 30 comes back, the renamed
        // instance regains its catalogue name, and the later 40 is dropped.
        _controller.Rollback(device.ComponentUId);

        Assert.Equal(("30", "Регулятор РТ-10"), (Setpoint(device).PreparedValue, device.InstanceName));
        // The handlers were attached before Save, so the single entry in each list shows that Save
        // raised neither event and Rollback raised each once.
        Assert.Equal([device.ComponentUId], loaded);
        Assert.Equal([device.ComponentUId], updated);
    }

    [Fact]
    public void ParameterFilesKeepEveryValueKindAcrossACopy()
    {
        var parameters = OpenRegulator().Parameters!.AllParameters().ToList();
        var mode = Assert.IsType<EnumParameter>(parameters[0]);

        // The copy keeps the runtime type, and its default option equals the second option of the
        // original.
        var copy = Assert.IsType<EnumParameter>(DeviceAggregate.DeepCopyParameter(mode));

        Assert.Equal(mode.Options[1], copy.DefaultOption);
        Assert.Equal(true, parameters.OfType<BoolParameter>().Single().DefaultValue);
        Assert.Equal("255.255.255.0", parameters.OfType<IpAddressParameter>().Last().DefaultValue);
        // The regulator file holds twelve distinct parameter types.
        Assert.Equal(12, parameters.Select(p => p.GetType()).Distinct().Count());
    }

    [AvaloniaFact]
    public void TheCatalogueTemplateIsFoundByAlgorithmOrElseByNameAndFirmware()
    {
        // The algorithm takes precedence. The name and firmware given here match nothing, yet the
        // template of regulator version 1.2 is returned.
        var byAlgorithm = _controller.GetDeviceTemplate("другое имя", "9.9",
            new Algorithm { Group = "Регуляторы", Name = "РТ-10", Version = "1.2" });
        var byName = _controller.GetDeviceTemplate(new DeviceInfo { Name = "Модуль ввода МВ-2", FirmwareVersion = "2.0" });

        Assert.Equal(("Регулятор РТ-10", "1.2"), (byAlgorithm!.Name, byAlgorithm.FirmwareVersion));
        Assert.Equal("Модуль ввода МВ-2", byName!.Name);
        // Without an algorithm, name and firmware must match together. No template matches the
        // input module with firmware 1.0, so null is returned.
        Assert.Null(_controller.GetDeviceTemplate(new DeviceInfo { Name = "Модуль ввода МВ-2", FirmwareVersion = "1.0" }));
    }
}
