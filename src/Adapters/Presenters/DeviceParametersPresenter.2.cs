/*
 * Tab document for the device parameter editor. From PresenterBase it inherits the event wiring to
 * DeviceController and the title updates. It supplies the lookup that turns a component id into a
 * DeviceAggregate. It also adds a view selector built from this presenter and the connection setup
 * factory, which it closes before the base teardown runs.
 */
using CommunityToolkit.Mvvm.ComponentModel;

using ConfigurationEditor.Application.Controllers;
using ConfigurationEditor.Application.Domain;
using ConfigurationEditor.Infrastructure.Adapters.ViewModelFactories;
using ConfigurationEditor.Infrastructure.Adapters.ViewModels;
using ConfigurationEditor.Infrastructure.Adapters.ViewModels.Base;
using EditorModule.MessageSystem;
using UniformResourceName;
using ConfigurationEditor.Application;

namespace ConfigurationEditor.Infrastructure.Adapters.Presenters
{
    /// <summary>
    /// Презентер для редактора параметров устройства.
    /// </summary>
    internal sealed class DeviceParametersPresenter : PresenterBase<DeviceAggregate, DeviceConfigViewModel, DeviceController>
    {
        public override Urn DocumentUrn { get; } = new(Constants.NamespaceIdentifier, Constants.ParameterTreeResourceName);

        public DeviceViewSelectorViewModel SelectorViewModel { get; }

        public DeviceParametersPresenter(
            Guid componentUId,
            DeviceConfigViewModel viewModel,
            DeviceController controller,
            ConnectionSetupViewModelFactory connectionSetupFactory) : base(componentUId, viewModel, controller)
        {
            // The selector receives this presenter itself along with the factory.
            SelectorViewModel = new DeviceViewSelectorViewModel(this, connectionSetupFactory);
        }

        /// <summary>
        /// Null when Context holds anything other than a DeviceConfigViewModel.
        /// </summary>
        public DeviceConfigViewModel? ViewModel => Context as DeviceConfigViewModel;

        protected override DeviceAggregate? GetModelFromController(Guid componentId)
        {
            // A missing or differently typed component yields null, and the base handlers then
            // skip their update.
            return _controller.Find(componentId) as DeviceAggregate;
        }

        public override bool OnClose()
        {
            SelectorViewModel.OnClosing();

            return base.OnClose();
        }
    }
}
