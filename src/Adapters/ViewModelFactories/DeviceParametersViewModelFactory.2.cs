/*
 * Supplies DeviceConfigViewModel instances for the parameter editor. CreateViewModel returns an
 * unloaded view model built from the shared controller and services. Callers use the inherited
 * Create(model) to get one that is already loaded, as DeviceParametersDocumentFactory does.
 */
using ConfigurationEditor.Application.Controllers;
using ConfigurationEditor.Application.Services;
using ConfigurationEditor.Infrastructure.Adapters.ViewModels;
using ConfigurationEditor.Infrastructure.Services;
using EditorModule.MessageSystem;
using ConfigurationEditor.Application.Domain;

namespace ConfigurationEditor.Infrastructure.Adapters.ViewModelFactories
{
    /// <summary>
    /// The base class wraps CreateViewModel with the null check and the Load call.
    /// </summary>
    internal class DeviceParametersViewModelFactory : ViewModelFactoryBase<DeviceAggregate, DeviceConfigViewModel>
    {
        private readonly IErrorChannel _errorChannel;
        private readonly INotificationService _notificationService;
        private readonly DeviceController _controller;
        private readonly IValidationService _validationService;

        public DeviceParametersViewModelFactory(
            DeviceController controller,
            IValidationService validationService,
            INotificationService notificationService,
            IErrorChannel errorChannel)
        {
            _controller = controller;
            _validationService = validationService;
            _notificationService = notificationService;
            _errorChannel = errorChannel;
        }

        /// <summary>
        /// Calling this directly yields a view model with no model, so Title is empty and IsLoaded
        /// is false until Load runs.
        /// </summary>
        public override DeviceConfigViewModel CreateViewModel()
        {
            return new DeviceConfigViewModel(
                _controller,
                _validationService,
                _notificationService,
                _errorChannel);
        }
    }
}
