/*
 * Creates a fresh, unloaded offline device view model on each call. Every view model shares the
 * same controller, offline info service and error channel.
 */
using ConfigurationEditor.Application.Controllers;
using ConfigurationEditor.Application.Services.DeviceOfflineInfo;
using ConfigurationEditor.Infrastructure.Adapters.ViewModels;
using EditorModule.MessageSystem;

namespace ConfigurationEditor.Infrastructure.Adapters.ViewModelFactories
{
    internal class DeviceOfflineViewModelFactory
    {
        private readonly IErrorChannel _errorChannel;
        private readonly IDeviceOfflineInfoService _offlineService;
        private readonly DeviceController _controller;

        public DeviceOfflineViewModelFactory(
            IDomainController controller,
            IDeviceOfflineInfoService offlineService,
            IErrorChannel errorChannel)
        {
            _errorChannel = errorChannel;
            _offlineService = offlineService;
            // The constructor accepts any IDomainController but throws InvalidCastException unless
            // it is a DeviceController.
            _controller = (DeviceController)controller;
        }

        public DeviceOfflineViewModel CreateViewModel()
        {
            // No model or component id is passed, so the view model starts empty.
            return new DeviceOfflineViewModel(
           _controller,
           _offlineService,
           _errorChannel);
        }
    }
}
