/*
 * Builds the tab document for adding a device offline. Each CreateDocument call asks the view
 * model factory for a fresh view model and wraps it, together with the component id, in a
 * DeviceOfflinePresenter. The result comes back as an already completed task.
 */
using ConfigurationEditor.Application;
using ConfigurationEditor.Infrastructure.Adapters.ViewModelFactories;
using ConfigurationEditor.Infrastructure.Adapters.Presenters;
using EditorModule.MessageSystem;
using UniformResourceName;

namespace ConfigurationEditor.Infrastructure.Adapters.DocumentFactories
{
    internal class DeviceOfflineDocumentFactory : IDocumentFactoryV2
    {
        private readonly DeviceOfflineViewModelFactory _viewModelFactory;
        public Urn DocumentUrn { get; } = new(Constants.NamespaceIdentifier, "offline_device_adding_editor.extension");

        public DeviceOfflineDocumentFactory(DeviceOfflineViewModelFactory viewModelFactory)
        {
            _viewModelFactory = viewModelFactory;
        }

        public Task<TabDocument?> CreateDocument(Guid componentUId)
        {
            var viewModel = _viewModelFactory.CreateViewModel();

            // This never returns null, and the component id goes only to the presenter; the view
            // model is not tied to it.
            return Task.FromResult<TabDocument?>(new DeviceOfflinePresenter(componentUId, viewModel));
        }
    }
}
