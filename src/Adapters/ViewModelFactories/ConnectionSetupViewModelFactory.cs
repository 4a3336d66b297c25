/*
 * Holds the services that a connection setup view model needs and hands out a new
 * ConnectionSetupViewModel per Create call, bound to the given component id. The factory keeps no
 * per-component state, so one instance can serve every editor. DeviceParametersPresenter passes it
 * on to its view selector.
 */
using ConfigurationEditor.Application.Controllers;
using ConfigurationEditor.Application.Services;
using ConfigurationEditor.Infrastructure.Adapters.ViewModels;
using ConfigurationEditor.Infrastructure.Services;
using EditorModule.MessageSystem;

namespace ConfigurationEditor.Infrastructure.Adapters.ViewModelFactories
{
    /// <summary>
    /// Factory для создания ConnectionSetupViewModel.
    /// </summary>
    internal sealed class ConnectionSetupViewModelFactory
    {
        private readonly IFindDevicesService _findDevicesService;
        private readonly IGetDeviceConfigService _getDeviceConfigService;
        /// <summary>
        /// Typed as the general domain controller, unlike the controllers in the device-specific
        /// factories.
        /// </summary>
        private readonly IDomainController _controller;
        private readonly INotificationService _notificationService;
        private readonly IErrorChannel _errorChannel;
        private readonly IValidationService _validationService;

        public ConnectionSetupViewModelFactory(
            IFindDevicesService findDevicesService,
            IGetDeviceConfigService getDeviceConfigService,
            IDomainController controller,
            INotificationService notificationService,
            IValidationService validationService,
            IErrorChannel errorChannel)
        {
            _findDevicesService = findDevicesService;
            _getDeviceConfigService = getDeviceConfigService;
            _controller = controller;
            _notificationService = notificationService;
            _validationService = validationService;
            _errorChannel = errorChannel;
        }

        public ConnectionSetupViewModel Create(Guid componentUId)
        {
            // The arguments follow the view model's constructor order, which differs from this
            // factory's. The component id sits between the controller and the notification
            // service, and the notification service comes before the validation service.
            return new ConnectionSetupViewModel(
                _findDevicesService,
                _getDeviceConfigService,
                _controller,
                componentUId,
                _notificationService,
                _validationService,
                _errorChannel);
        }
    }
}
