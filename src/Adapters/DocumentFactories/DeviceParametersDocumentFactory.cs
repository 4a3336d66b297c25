/*
 * Opens a device-parameters tab for a component. It finds the DeviceAggregate through the device
 * controller, has the parameters factory create and load the view model from it, and wraps both in
 * a DeviceParametersPresenter together with the connection-setup factory. DocumentUrn, PluginUrn
 * and the explicit interface member all return the same ParameterTreeResourceName URN, which the
 * presenter also reports.
 */
using ConfigurationEditor.Application.Controllers;
using ConfigurationEditor.Application.Domain;
using ConfigurationEditor.Infrastructure.Adapters.Presenters;
using ConfigurationEditor.Infrastructure.Adapters.ViewModelFactories;
using ConfigurationEditor.Infrastructure.Adapters.ViewModels;
using EditorModule.MessageSystem;

namespace ConfigurationEditor.Infrastructure.Adapters.DocumentFactories;

/// <summary>
/// Фабрика создания документа представления параметров устройства.
/// </summary>
internal class DeviceParametersDocumentFactory : IDocumentFactoryV2
{
    private readonly DeviceController _controller;
    private readonly DeviceParametersViewModelFactory _viewModelFactory;
    private readonly ConnectionSetupViewModelFactory _connectionSetupFactory;

    /// <inheritdoc/>
    public UniformResourceName.Urn DocumentUrn { get; } = new(
        Application.Constants.NamespaceIdentifier,
        Application.Constants.ParameterTreeResourceName);

    /// <inheritdoc/>
    public UniformResourceName.Urn PluginUrn => DocumentUrn;

    /// <inheritdoc/>
    UniformResourceName.Urn IDocumentFactoryV2.DocumentUrn => DocumentUrn;

    public DeviceParametersDocumentFactory(
        DeviceController controller,
        DeviceParametersViewModelFactory viewModelFactory,
        ConnectionSetupViewModelFactory connectionSetupFactory)
    {
        _controller = controller;
        _viewModelFactory = viewModelFactory;
        _connectionSetupFactory = connectionSetupFactory;
    }

    /// <inheritdoc/>
    public Task<TabDocument> CreateDocument(Guid componentUId)
    {
        // The as cast turns both a missing component and an aggregate of another type into null.
        var model = _controller.Find(componentUId) as DeviceAggregate;

        if (model is null)
        {
            // When no device is found, the task completes with a null document instead of
            // throwing, so the caller receives null rather than a tab.
            return Task.FromResult<TabDocument>(null!);
        }

        var viewModel = _viewModelFactory.Create(model);
        var presenter = new DeviceParametersPresenter(componentUId, viewModel, _controller, _connectionSetupFactory);

        return Task.FromResult<TabDocument>(presenter);
    }
}
