/*
 * Opens the offline-device adding tab. For each requested component id it takes a new view model
 * from DeviceOfflineViewModelFactory and wraps it in a DeviceOfflinePresenter. Its URN matches the
 * one the presenter reports.
 */
using ConfigurationEditor.Infrastructure.Adapters.Presenters;
using ConfigurationEditor.Infrastructure.Adapters.ViewModelFactories;
using ConfigurationEditor.Infrastructure.Adapters.ViewModels;
using EditorModule.MessageSystem;

namespace ConfigurationEditor.Infrastructure.Adapters.DocumentFactories;

/// <summary>
/// Фабрика создания документа представления offline устройства.
/// </summary>
internal class DeviceOfflineDocumentFactory : IDocumentFactoryV2
{
    private readonly DeviceOfflineViewModelFactory _viewModelFactory;

    /// <inheritdoc/>
    public UniformResourceName.Urn DocumentUrn { get; } = new(
        Application.Constants.NamespaceIdentifier,
        "offline_device_adding_editor.extension");

    /// <summary>
    /// Конструктор.
    /// </summary>
    /// <param name="viewModelFactory">ViewModel factory.</param>
    public DeviceOfflineDocumentFactory(DeviceOfflineViewModelFactory viewModelFactory)
    {
        _viewModelFactory = viewModelFactory;
    }

    /// <inheritdoc/>
    public Task<TabDocument> CreateDocument(Guid componentUId)
    {
        // No model is looked up, so the call works for any id, and the result is completed
        // synchronously through Task.FromResult.
        var viewModel = _viewModelFactory.CreateViewModel();

        var presenter = new DeviceOfflinePresenter(componentUId, viewModel);

        return Task.FromResult<TabDocument>(presenter);
    }
}
