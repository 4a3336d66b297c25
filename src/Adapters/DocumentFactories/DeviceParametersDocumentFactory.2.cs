/*
 * Opens the parameter editor for an existing device. CreateDocument looks the component up in
 * DeviceController, loads it into a new view model through the view model factory, and wraps both
 * in a DeviceParametersPresenter. The presenter also receives the controller, for its save, rename
 * and load events, and the connection setup factory. All of this runs synchronously, so the
 * returned task is already completed.
 */
using ConfigurationEditor.Application;
using ConfigurationEditor.Application.Controllers;
using ConfigurationEditor.Application.Domain;
using ConfigurationEditor.Infrastructure.Adapters.Presenters;
using ConfigurationEditor.Infrastructure.Adapters.ViewModelFactories;
using EditorModule.MessageSystem;
using UniformResourceName;

namespace ConfigurationEditor.Infrastructure.Adapters.DocumentFactories
{
    internal class DeviceParametersDocumentFactory : IDocumentFactoryV2
    {
        private readonly DeviceController _controller;
        private readonly DeviceParametersViewModelFactory _viewModelFactory;
        private readonly ConnectionSetupViewModelFactory _connectionSetupFactory;

        public Urn DocumentUrn { get; } = new(Constants.NamespaceIdentifier, Constants.ParameterTreeResourceName);

        public DeviceParametersDocumentFactory(
            DeviceController controller,
            DeviceParametersViewModelFactory viewModelFactory,
            ConnectionSetupViewModelFactory connectionSetupFactory)
        {
            _controller = controller;
            _viewModelFactory = viewModelFactory;
            _connectionSetupFactory = connectionSetupFactory;
        }

        public Task<TabDocument?> CreateDocument(Guid componentUId)
        {
            var model = _controller.Find(componentUId) as DeviceAggregate;

            // No tab is created when the id is unknown or when the found component is not a
            // DeviceAggregate.
            if (model == null)
                return Task.FromResult<TabDocument?>(null);

            // The inherited Create loads the model into the view model before returning it.
            var viewModel = _viewModelFactory.Create(model);

            return Task.FromResult<TabDocument?>(new DeviceParametersPresenter(componentUId, viewModel, _controller, _connectionSetupFactory));
        }

        /// <summary>
        /// PluginUrn and the explicit interface member both return the same URN as DocumentUrn.
        /// </summary>
        public Urn PluginUrn => DocumentUrn;

        Urn IDocumentFactoryV2.DocumentUrn => DocumentUrn;
    }
}
