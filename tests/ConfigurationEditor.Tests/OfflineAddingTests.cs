/*
 * Tests the offline adding tab, the catalogue tree from which a device is added to the project
 * without a unit. Each test opens the tab through its document factory and waits for the tree to
 * load. It then adds a version, searches by name, or selects a version and checks the result.
 */
using Avalonia.Headless.XUnit;
using ConfigurationEditor.Infrastructure.Adapters.Presenters;
using ConfigurationEditor.Infrastructure.Adapters.ViewModels;
using ConfigurationEditor.Messages.Messages;
using ConfigurationEditor.Messages.Queries;

namespace ConfigurationEditor.Tests;

public class OfflineAddingTests
{
    /// <summary>
    /// Nodes load after the document is created, so the tab is returned only once the tree holds at
    /// least one category.
    /// </summary>
    private static async Task<DeviceOfflineViewModel> OpenTab(Host host)
    {
        var factory = host.Module.DocumentFactories.Single(f => f.DocumentUrn.NamespaceSpecificString == "offline_device_adding_editor.extension");
        var presenter = Assert.IsType<DeviceOfflinePresenter>(await factory.CreateDocument(Guid.NewGuid()));
        var vm = Assert.IsType<DeviceOfflineViewModel>(presenter.Context);
        await Host.Until(() => vm.Nodes.Count > 0);
        return vm;
    }

    [AvaloniaFact]
    public async Task AddingACatalogueVersionLandsADeviceWithTheParametersOfItsFile()
    {
        using var host = new Host();
        var vm = await OpenTab(host);
        // The path is a category, then its single device, then one of that device's versions by
        // title.
        var version = vm.Nodes.Single(n => n.Title == "Регуляторы").SubNodes!.Single().SubNodes!.Single(n => n.Title == "1.2");

        version.AddDeviceCommand.Execute(null);
        // Adding finishes asynchronously, so the test waits for the bus message that announces the
        // new component.
        await Host.Until(() => host.Bus.Items.Count > 0);

        var added = Assert.IsType<DeviceComponentAddedMessage>(host.Bus.Items.Single());
        Assert.Equal(("Регулятор РТ-10", "Регулятор РТ-10"), (added.DeviceName, added.FactoryName));
        // The added component's id serves as the correlation id of a tag-map query, whose content
        // shows the parameters of the 1.2 file.
        var query = new GetTagMapQuery { CorrelationId = added.ComponentUId };
        await host.Module.MessageEndPoint.Dispatch(query);
        var tagMap = Assert.IsType<GetTagMapResponse>(await query.Header.ResultChannel.Result).TagMap.Content;
        Assert.Contains("80;2;Коэффициент усиления", tagMap);
        Assert.Contains("0;2;Режим работы", tagMap);
    }

    [AvaloniaFact]
    public async Task SearchKeepsMatchingDevicesOnlyAndHighlightsThem()
    {
        using var host = new Host();
        var vm = await OpenTab(host);

        // Lower-case мв matches the input module, which leaves only its category and expands it.
        // The matching device's name is split into three inlines for the highlight.
        vm.SearchText = "мв";

        var category = Assert.Single(vm.Nodes);
        Assert.Equal("Модули ввода-вывода", category.Title);
        Assert.True(category.IsExpanded);
        var device = Assert.Single(category.SubNodes!);
        Assert.Equal(3, device.HighlightedNameInlines.Count);

        // Clearing the search brings back both categories and collapses the one the search
        // expanded.
        vm.SearchText = string.Empty;

        Assert.Equal(2, vm.Nodes.Count);
        Assert.False(category.IsExpanded);
    }

    [AvaloniaFact]
    public async Task SelectingAVersionShowsItsCatalogueInfo()
    {
        using var host = new Host();
        var vm = await OpenTab(host);

        // Setting SelectedNode alone fills SelectedDevice with that version's catalogue info: name
        // and version, an image and its change notes.
        vm.SelectedNode = vm.Nodes.Single(n => n.Title == "Регуляторы").SubNodes!.Single().SubNodes!.Single(n => n.Title == "1.2");

        Assert.Equal("РТ-10 / 1.2", vm.SelectedDevice!.InfoName);
        Assert.NotNull(vm.SelectedDevice.Image);
        Assert.StartsWith("Добавлен", vm.SelectedDevice.WhatsNew);
    }
}
