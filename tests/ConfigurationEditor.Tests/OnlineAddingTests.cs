/*
 * Tests the online adding tab against the simulated units. It covers USB search, search by one IP
 * or by an IP range, adding found devices to the project, assigning an address through the DHCP
 * server, and the error tip of the IP field. Searches start with the find command and end when
 * IsSearchingDevices turns false, after which the factory numbers found are compared. Added
 * devices are checked through the bus messages the host records and a tag-map query.
 */
using System.Net;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.VisualTree;
using ConfigurationEditor.Infrastructure.Adapters.Presenters;
using ConfigurationEditor.Infrastructure.Adapters.ViewModels;
using ConfigurationEditor.Infrastructure.Details.UserControls;
using ConfigurationEditor.Infrastructure.Properties;
using ConfigurationEditor.Messages.Messages;
using ConfigurationEditor.Messages.Queries;

namespace ConfigurationEditor.Tests;

public class OnlineAddingTests
{
    /// <summary>
    /// The online tab comes from the factory whose URN names the online adding editor. Its context
    /// holds the view models under test.
    /// </summary>
    private static async Task<MainPresenter> OpenPresenter(Host host)
    {
        var factory = host.Module.DocumentFactories.Single(f => f.DocumentUrn.NamespaceSpecificString == "online_device_adding_editor.extension");
        return Assert.IsType<MainPresenter>(await factory.CreateDocument(Guid.NewGuid()));
    }

    private static async Task<MainViewModel> OpenTab(Host host) => Assert.IsType<MainViewModel>((await OpenPresenter(host)).Context);

    /// <summary>
    /// The same command starts and stops a search, so it is executed once here, and the helper
    /// waits until the search ends.
    /// </summary>
    private static async Task<string[]> Search(DeviceConnectionViewModel vm)
    {
        vm.FindDeviceCommand.Execute(null);
        await Host.Until(() => !vm.IsSearchingDevices);
        return vm.CurrentFoundDevices.Select(d => d.FactoryNumber).ToArray();
    }

    [AvaloniaFact]
    public async Task UsbSearchFindsTheUsbUnitsWithTheirCatalogueInfo()
    {
        using var host = new Host();
        var vm = (await OpenTab(host)).DeviceConnectionViewModel;

        // With TCP mode left off, the search finds the two USB units in this order, each with an
        // image and a description from the catalogue.
        Assert.Equal(["10-0001", "20-0001"], await Search(vm));
        Assert.NotNull(vm.CurrentFoundDevices[0].Image);
        Assert.NotEmpty(vm.CurrentFoundDevices[1].AboutDevice);
    }

    [AvaloniaFact]
    public async Task OneIpFindsTheUnitThereAndABadIpIsRefused()
    {
        using var host = new Host();
        var vm = (await OpenTab(host)).DeviceConnectionViewModel;
        vm.IsTcpMode = true;

        vm.IpAddressInput = "127.0.0.50";
        Assert.Equal(["20-0002"], await Search(vm));

        vm.IpAddressInput = "127.0.0.300";
        Assert.Equal(["20-0002"], await Search(vm));
        Assert.NotNull(vm.IpAddressErrorTooltip);
    }

    [AvaloniaFact]
    public async Task RangeSearchFindsTheUnitsInsideTheRangeAndStopEndsIt()
    {
        using var host = new Host();
        var vm = (await OpenTab(host)).DeviceConnectionViewModel;
        vm.IsTcpMode = true;
        vm.IsSingleDeviceMode = false;
        vm.IpAddressStartInput = "127.0.0.10";
        vm.IpAddressEndInput = "127.0.0.20";

        // The first execute starts the range search and turns the button title into Stop. The
        // second execute ends the search before any unit is listed.
        vm.FindDeviceCommand.Execute(null);
        Assert.Equal(Resources.StopDeviceSearching, vm.SearchDeviceTitle);
        vm.FindDeviceCommand.Execute(null);
        await Host.Until(() => !vm.IsSearchingDevices);
        Assert.Empty(vm.CurrentFoundDevices);

        Assert.Equal(["10-0002", "10-0003", "30-0001"], await Search(vm));
    }

    [AvaloniaFact]
    public async Task AddedDevicesReachTheEditorOnceWithTheirParameters()
    {
        using var host = new Host();
        var vm = (await OpenTab(host)).DeviceConnectionViewModel;
        await Search(vm);
        foreach (var device in vm.CurrentFoundDevices)
            vm.SelectedDevices.Add(device);

        // Both found devices are added, so two bus messages are expected. The second execute and
        // the 200 ms wait check that adding the same devices again sends no further message.
        vm.AddDeviceCommand.Execute(null);
        await Host.Until(() => host.Bus.Items.Count == 2);
        vm.AddDeviceCommand.Execute(null);
        await Task.Delay(200);

        var added = host.Bus.Items.Cast<DeviceComponentAddedMessage>().ToList();
        // The messages keep the order of the found devices.
        Assert.Equal(["Регулятор РТ-10", "Модуль ввода МВ-2"], added.Select(a => a.DeviceName));
        var query = new GetTagMapQuery { CorrelationId = added[0].ComponentUId };
        await host.Module.MessageEndPoint.Dispatch(query);
        Assert.Contains("0;2;Режим работы", Assert.IsType<GetTagMapResponse>(await query.Header.ResultChannel.Result).TagMap.Content);
    }

    [AvaloniaFact]
    public async Task AnAddressTheDhcpServerAcknowledgesYieldsItsDeviceWithConfiguration()
    {
        using var host = new Host();
        var main = await OpenTab(host);

        // Opening the assign view starts the DHCP-based search. The test waits for the one
        // acknowledged unit to be listed and for the search to end.
        main.DeviceConnectionViewModel.OpenAssignIpCommand.Execute(null);
        var vm = Assert.IsType<AssignIpAddressViewModel>(main.ActiveLeftViewModel);
        await Host.Until(() => vm.AssignedDevices.Count == 1 && !vm.IsSearchingDevices);

        var device = vm.AssignedDevices.Single();
        Assert.Equal("20-0003", device.FactoryNumber);
        Assert.NotNull(device.DeviceInfo!.Parameters);
        // The address the view shows is the one the simulated server gave the unit.
        Assert.Equal(device.IpAddress, host.Devices.Units.Single(u => u.FactoryNumber == "20-0003").Address);

        // Changing the preferred DNS pushes a new config to the server at once, and the recording
        // wrapper keeps that config.
        vm.PreferredDnsInput = "192.168.5.1";
        Assert.Contains(IPAddress.Parse("192.168.5.1"), host.DhcpConfigs.LastConfig!.DnsServers);

        // Going back returns to the connection view and leaves the DHCP server stopped.
        vm.GoBackCommand.Execute(null);
        Assert.Same(main.DeviceConnectionViewModel, main.ActiveLeftViewModel);
        Assert.False(host.Dhcp.IsStarted);
    }

    [AvaloniaFact]
    public async Task TheIpFieldOpensATipOnlyWhenItHasAnError()
    {
        using var host = new Host();
        var presenter = await OpenPresenter(host);
        var vm = Assert.IsType<MainViewModel>(presenter.Context).DeviceConnectionViewModel;
        vm.IsTcpMode = true;
        vm.IpAddressInput = "127.0.0.50";
        var window = host.ShowInWindow(presenter);
        // The hovered control is the inner TextBox of the first visible ErrorTextBox.
        var field = window.GetVisualDescendants().OfType<ErrorTextBox>().First(f => f.IsEffectivelyVisible).GetVisualDescendants().OfType<TextBox>().First();

        Assert.False(await Host.TipOpensOnHover(window, field));
        vm.IpAddressInput = "127.0.0.999";
        vm.FindDeviceCommand.Execute(null);
        Assert.True(await Host.TipOpensOnHover(window, field));
    }
}
