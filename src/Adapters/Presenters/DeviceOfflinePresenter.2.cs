/*
 * Tab document for the offline device adding editor. It exposes its view model as Context for
 * binding and shows a fixed resource title. It never reports unsaved changes, and it lets the view
 * model clean up before the base class closes the tab.
 */
using ConfigurationEditor.Application;
using ConfigurationEditor.Infrastructure.Adapters.ViewModels;
using ConfigurationEditor.Infrastructure.Adapters.ViewModels.Base;
using ConfigurationEditor.Infrastructure.Properties;
using EditorModule.MessageSystem;
using UniformResourceName;

namespace ConfigurationEditor.Infrastructure.Adapters.Presenters
{
    /// <summary>
    /// Презентер для устройств в офлайн режиме
    /// </summary>
    internal sealed class DeviceOfflinePresenter : TabDocument
    {
        public override Urn DocumentUrn { get; } = new(Constants.NamespaceIdentifier, "offline_device_adding_editor.extension");

        private readonly DeviceOfflineViewModel _viewModel;

        public DeviceOfflinePresenter(Guid componentUId, DeviceOfflineViewModel viewModel) : base(componentUId)
        {
            _viewModel = viewModel;
            Context = viewModel;
            Title = Resources.DeviceOfflineAddingTitle;
        }

        public override bool OnClose()
        {
            (_viewModel as IClosable)?.OnClosing();
            return base.OnClose();
        }

        public override bool IsModified() => false;
    }
}
