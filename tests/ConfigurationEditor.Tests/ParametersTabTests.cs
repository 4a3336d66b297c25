/*
 * Tests the device parameters tab, which the document factory builds for a component id. A device
 * enters the project in one of two ways: by dispatching an open-from-file command for regulator
 * 1.2, or by adding a simulated unit online and waiting until its tab is online with a filled
 * tree. The tests cover the parameter tree, its editors and tips, search, prepared values,
 * connection setup, reading, polling, writing, reboot and factory reset. The helpers below walk
 * the tree by name and answer confirmation dialogs.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using ConfigurationEditor.Application.Domain;
using ConfigurationEditor.Infrastructure.Adapters.Presenters;
using ConfigurationEditor.Infrastructure.Adapters.ViewModels;
using ConfigurationEditor.Infrastructure.Details.UserControls;
using ConfigurationEditor.Infrastructure.Details.Views.Dialogs;
using ConfigurationEditor.Messages.Commands;
using ConfigurationEditor.Messages.Messages;

namespace ConfigurationEditor.Tests;

public sealed class ParametersTabTests : IDisposable
{
    private readonly Host _host = new();

    /// <summary>
    /// The component id is passed as the document id, so the tab opened is bound to that device.
    /// </summary>
    private async Task<DeviceParametersPresenter> OpenTab(Guid componentUId)
    {
        var factory = _host.Module.DocumentFactories.Single(f => f.DocumentUrn.NamespaceSpecificString == "device_parameters_editor.extension");
        return Assert.IsType<DeviceParametersPresenter>(await factory.CreateDocument(componentUId));
    }

    /// <summary>A catalogue device of the project, as "open from file" adds it.</summary>
    private async Task<DeviceParametersPresenter> OpenFromFile()
    {
        // The command's correlation id becomes the new device's component id, which is why the
        // same id opens its tab.
        var command = new OpenDeviceFromFileCommand { CorrelationId = Guid.NewGuid(), FilePath = Host.CatalogueFile("Регуляторы", "Регулятор РТ-10", "1.2") };
        await _host.Module.MessageEndPoint.Dispatch(command);
        return await OpenTab(command.CorrelationId);
    }

    /// <summary>A device added online from the unit at the address, with its tab open once it is connected.</summary>
    private async Task<DeviceConfigViewModel> OpenConnected(string ipAddress)
    {
        // Identifying the unit first gives the device info the online search would pass to the
        // controller. The device is then looked up by factory number to get its component id.
        var info = await _host.Devices.IdentifyTcpDeviceAsync(ipAddress, CancellationToken.None);
        await _host.Controller.AddOnlineDevices([info]);
        var vm = (await OpenTab(_host.Controller.FindDevice(info!.FactoryNumber)!.ComponentUId)).ViewModel!;
        // Connection and the first tree fill happen after the tab opens, so the view model is
        // returned only once both are done.
        await Host.Until(() => vm.IsDeviceOnline && vm.TreeSource.Items.Any());
        return vm;
    }

    /// <summary>
    /// Flattens the tree depth-first, listing each catalogue node before the nodes of its
    /// AllChildren; every other node is a leaf.
    /// </summary>
    private static IEnumerable<ParameterNode> Nodes(IEnumerable<ParameterNode> nodes)
        => nodes.SelectMany(n => n is CatalogueNode c ? Nodes(c.AllChildren).Prepend(n) : [n]);

    /// <summary>
    /// Single throws unless exactly one node in the whole tree, catalogue or parameter, has the
    /// name.
    /// </summary>
    private static ParameterNode Node(DeviceConfigViewModel vm, string name) => Nodes(vm.TreeSource.Items).Single(n => n.Name == name);

    /// <summary>Answers the next confirmation dialog the tab shows with Ok.</summary>
    private static async Task ConfirmWith(Func<Task> action)
    {
        // The dialog is looked for among the windows owned by the main window. A shown window is
        // therefore installed as MainWindow for the call and removed in finally.
        var owner = new Window();
        var desktop = (ClassicDesktopStyleApplicationLifetime)Avalonia.Application.Current!.ApplicationLifetime!;
        desktop.MainWindow = owner;
        owner.Show();
        try
        {
            // The action is started but not awaited yet, since it stays pending until the dialog
            // is closed.
            var running = action();
            await Host.Until(() => owner.OwnedWindows.OfType<ConfirmationDialog>().Any());
            // Closing with true gives the Ok answer. The action is then awaited so that its
            // failures surface in the test.
            owner.OwnedWindows.OfType<ConfirmationDialog>().Single().Close(true);
            await running;
        }
        finally
        {
            desktop.MainWindow = null;
            owner.Close();
        }
    }

    [AvaloniaFact]
    public async Task TheTreeShowsTheFileCataloguesWithAnEditorForEachKind()
    {
        var presenter = await OpenFromFile();
        var window = _host.ShowInWindow(presenter);

        // The top level holds the file's four catalogues in this order.
        Assert.Equal(["Регулирование", "Сеть", "Часы", "Диагностика"], presenter.ViewModel!.TreeSource.Items.Select(n => n.Name));
        presenter.ViewModel.ExpandAllCommand.Execute(null);
        // Editors appear in the visual tree only after expanding, so the test waits for the
        // bitmask editor.
        await Host.Until(() => window.GetVisualDescendants().OfType<BitmaskPickerControl>().Any());

        // The expanded rows include three date-time editors and a text block showing the range
        // 0..9.99.
        Assert.Equal(3, window.GetVisualDescendants().OfType<DateTimePickerControl>().Count());
        Assert.Contains(window.GetVisualDescendants().OfType<TextBlock>(), t => t.Text == "0..9.99");
        presenter.ViewModel.CollapseAllCommand.Execute(null);
        // Collapsing removes the editors from the visual tree again.
        await Host.Until(() => !window.GetVisualDescendants().OfType<BitmaskPickerControl>().Any());
    }

    [AvaloniaFact]
    public async Task ARollbackRebuildsTheTreeWithItsColumnsFillingTheWidth()
    {
        var presenter = await OpenFromFile();
        _host.ShowInWindow(presenter);
        // Column widths are known only after layout, so the test waits until the first column is
        // wider than 100.
        await Host.Until(() => presenter.ViewModel!.TreeSource.Columns[0].ActualWidth > 100);
        var width = presenter.ViewModel!.TreeSource.Columns[0].ActualWidth;

        // The rollback rebuilds the tree, and its first column must return to the width it had
        // before.
        await _host.Module.MessageEndPoint.Dispatch(new RollbackChangesCommand { CorrelationId = presenter.UniqueId });

        await Host.Until(() => presenter.ViewModel.TreeSource.Columns[0].ActualWidth == width);
    }

    [AvaloniaFact]
    public async Task APreparedValueOpensATipOnlyWhenItIsInvalid()
    {
        var presenter = await OpenFromFile();
        var window = _host.ShowInWindow(presenter);
        var vm = presenter.ViewModel!;
        // 42 is a valid setpoint, while 500 is an invalid sensor correction, as the next tests
        // also show.
        Node(vm, "Уставка").PreparedValue = "42";
        Node(vm, "Коррекция датчика").PreparedValue = "500";
        vm.ExpandAllCommand.Execute(null);
        await Host.Until(() => window.GetVisualDescendants().OfType<TextBox>().Any(t => t.DataContext == Node(vm, "Уставка")));

        // The tip belongs to the Border around the editor's TextBox. That TextBox is found through
        // the node it is bound to.
        Border Cell(string name) => window.GetVisualDescendants().OfType<TextBox>().First(t => t.DataContext == Node(vm, name)).FindAncestorOfType<Border>()!;
        Assert.False(await Host.TipOpensOnHover(window, Cell("Уставка")));
        Assert.True(await Host.TipOpensOnHover(window, Cell("Коррекция датчика")));
    }

    [AvaloniaFact]
    public async Task SearchShowsMatchingCataloguesExpandedAndClearingRestoresTheTree()
    {
        var vm = (await OpenFromFile()).ViewModel!;

        // A partial word finds the setpoint, so only its catalogue remains, and it is expanded.
        vm.SearchText = "уставк";
        await Host.Until(() => vm.TreeSource.Items.Count() == 1);
        Assert.True(vm.TreeSource.Items.First().IsExpanded);
        // Text that matches nothing leaves the tree empty and sets IsSearchResultEmpty.
        vm.SearchText = "нет такого";
        await Host.Until(() => vm.IsSearchResultEmpty);
        vm.SearchText = string.Empty;

        // Clearing the search restores all four catalogues collapsed, and the empty flag goes off.
        await Host.Until(() => vm.TreeSource.Items.Count() == 4);
        Assert.False(vm.IsSearchResultEmpty || vm.TreeSource.Items.First().IsExpanded);
    }

    [AvaloniaFact]
    public async Task AnEditMakesAValuePreparedMarksAnInvalidOneAndClearingUndoesBoth()
    {
        var presenter = await OpenFromFile();
        var vm = presenter.ViewModel!;

        Node(vm, "Уставка").PreparedValue = "42";
        Node(vm, "Коррекция датчика").PreparedValue = "500";

        // The edit makes the setpoint prepared and valid, the correction fails IsValid, and the
        // tab title gains a trailing asterisk.
        Assert.True(Node(vm, "Уставка").IsPrepared && Node(vm, "Уставка").IsValid());
        Assert.False(Node(vm, "Коррекция датчика").IsValid());
        Assert.EndsWith("*", presenter.Title);
        // The bus message follows asynchronously, so the test waits for the last prepared-values
        // message to report WithInvalid.
        await Host.Until(() => _host.Bus.Items.OfType<PreparedValuesChangedMessage>().LastOrDefault()?.State == PreparedValuesState.WithInvalid);

        // Clearing removes every prepared value in the tree, and the last state message goes back
        // to None.
        vm.ClearPreparedValuesCommand.Execute(null);

        Assert.DoesNotContain(Nodes(vm.TreeSource.Items), n => n.IsPrepared);
        await Host.Until(() => _host.Bus.Items.OfType<PreparedValuesChangedMessage>().Last().State == PreparedValuesState.None);
    }

    [AvaloniaFact]
    public async Task ConnectingBindsAMatchingUnitAndRefusesAnotherModel()
    {
        var presenter = await OpenFromFile();
        var vm = presenter.ViewModel!;
        // The second view selector shows the connection setup for this device.
        presenter.SelectorViewModel.SelectedViewSelector = presenter.SelectorViewModel.ViewSelectors[1];
        var setup = Assert.IsType<ConnectionSetupViewModel>(presenter.SelectorViewModel.ActiveChildViewModel);
        setup.IsTcpMode = true;

        setup.IpAddressInput = "127.0.0.50";
        setup.ToggleConnectionCommand.Execute(null);
        await Host.Until(() => !setup.IsConnecting);
        Assert.Equal(DeviceConnectionState.Idle, setup.ConnectionState);

        setup.IpAddressInput = "127.0.0.11";
        setup.ToggleConnectionCommand.Execute(null);
        await Host.Until(() => setup.ConnectionState == DeviceConnectionState.Connected && vm.IsDeviceOnline);
        Assert.Equal("10-0002", _host.Controller.FindDevice("10-0002")?.FactoryNumber);

        // A second device that was connected before still can't take the first one's unit.
        var other = await OpenFromFile();
        other.SelectorViewModel.SelectedViewSelector = other.SelectorViewModel.ViewSelectors[1];
        var otherSetup = Assert.IsType<ConnectionSetupViewModel>(other.SelectorViewModel.ActiveChildViewModel);
        // With no address given in USB mode, more than one unit answers, so the setup reports
        // MultipleFound and waits for a choice.
        otherSetup.ToggleConnectionCommand.Execute(null);
        await Host.Until(() => otherSetup.ConnectionState == DeviceConnectionState.MultipleFound && !otherSetup.IsConnecting);
        // After choosing unit 10-0001, the next toggle connects without waiting.
        otherSetup.SelectedUsbDevice = otherSetup.CurrentFoundUsbDevices.Single(d => d.FactoryNumber == "10-0001");
        otherSetup.ToggleConnectionCommand.Execute(null);
        Assert.Equal(DeviceConnectionState.Connected, otherSetup.ConnectionState);
        // Toggling again disconnects. The attempt over TCP at the unit the first device holds then
        // ends Idle, and 10-0001 stays in the project.
        otherSetup.ToggleConnectionCommand.Execute(null);
        otherSetup.IsTcpMode = true;
        otherSetup.IpAddressInput = "127.0.0.11";
        otherSetup.ToggleConnectionCommand.Execute(null);
        await Host.Until(() => !otherSetup.IsConnecting);
        Assert.Equal(DeviceConnectionState.Idle, otherSetup.ConnectionState);
        Assert.NotNull(_host.Controller.FindDevice("10-0001"));
    }

    [AvaloniaFact]
    public async Task ReadFillsTheDeviceValuesAndPollingKeepsUpdatingTheMeasurements()
    {
        var vm = await OpenConnected("127.0.0.11");

        // Values read while a search hides the parameters reach them all the same.
        vm.SearchText = "нет такого";
        await Host.Until(() => vm.IsSearchResultEmpty);
        // The progress bar hides when the read ends, even with every parameter hidden by the
        // search.
        vm.ReadValuesCommand.Execute(null);
        await Host.Until(() => !vm.IsProgressBarVisible);
        vm.SearchText = string.Empty;
        await Host.Until(() => vm.TreeSource.Items.Any());
        Assert.Equal("25.0", Node(vm, "Уставка").DeviceValue);

        // Polling is switched on. The test waits for a first operating-time value and then for a
        // different one, and then switches polling off.
        vm.TogglePollingCommand.Execute(null);
        await Host.Until(() => Node(vm, "Наработка").DeviceValue is string);
        var first = Node(vm, "Наработка").DeviceValue;
        await Host.Until(() => !Equals(Node(vm, "Наработка").DeviceValue, first));
        vm.TogglePollingCommand.Execute(null);
    }

    [AvaloniaFact]
    public async Task WriteAfterConfirmationWritesOnlyTheValidValues()
    {
        var vm = await OpenConnected("127.0.0.11");
        Node(vm, "Уставка").PreparedValue = "42";
        Node(vm, "Коррекция датчика").PreparedValue = "500";
        // Write becomes enabled only after the prepared values are taken in, so the test waits for
        // it.
        await Host.Until(() => vm.IsWriteEnabled);

        await ConfirmWith(() => vm.WriteValuesCommand.ExecuteAsync(null));

        // The valid 42 is written and is no longer prepared. The invalid 500 stays prepared, and
        // the unit keeps its own value 0.
        Assert.Equal(("42", false), (Node(vm, "Уставка").DeviceValue, Node(vm, "Уставка").IsPrepared));
        Assert.True(Node(vm, "Коррекция датчика").IsPrepared);
        var unit = _host.Devices.Units.Single(u => u.Address == "127.0.0.11");
        Assert.Equal("0", unit.Configuration.AllParameters().Single(p => p.Name == "Коррекция датчика").DeviceValue);
    }

    [AvaloniaFact]
    public async Task RebootTakesTheUnitDownUntilItAnswersAndFactoryResetRestoresTheDefaults()
    {
        var vm = await OpenConnected("127.0.0.13");
        var unit = _host.Devices.Units.Single(u => u.Address == "127.0.0.13");
        // The time is taken before the reboot to prove that the unit went down after this point.
        var started = DateTime.UtcNow;

        await vm.RebootDeviceCommand.ExecuteAsync(null);
        // The tab shows the device online again once the unit answers, and by then DownUntil lies
        // between the start and now.
        await Host.Until(() => vm.IsDeviceOnline && !vm.IsProgressBarVisible);
        Assert.True(unit.DownUntil > started && DateTime.UtcNow >= unit.DownUntil);

        // Before the reset the unit reports 250 for the pulse time. After the factory reset is
        // confirmed, both the unit and the tab show 100.
        Assert.Equal("250", Node(vm, "Время импульса").DeviceValue);
        await ConfirmWith(() => vm.FactoryResetCommand.ExecuteAsync(null));

        Assert.Equal("100", unit.Configuration.AllParameters().Single(p => p.Name == "Время импульса").DeviceValue);
        Assert.Equal("100", Node(vm, "Время импульса").DeviceValue);
    }

    [AvaloniaFact]
    public async Task ADeviceWithIncompleteDataLoadsItsConfigurationWhenItsTabOpens()
    {
        // Opening this device's tab loads its configuration, so its two catalogues appear and the
        // device's IncompleteData flag ends cleared.
        var vm = await OpenConnected("127.0.0.13");

        Assert.Equal(["Выходы", "Сеть"], vm.TreeSource.Items.Select(n => n.Name));
        Assert.False(_host.Controller.FindDevice("30-0001")!.IncompleteData);
    }

    /// <summary>
    /// Disposes the module after each test.
    /// </summary>
    public void Dispose() => _host.Dispose();
}
