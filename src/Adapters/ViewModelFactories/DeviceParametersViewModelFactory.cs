/*
 * Creates the view model behind the device-parameters tab and wires in the device controller,
 * validation service, notification service and error channel. It supplies only the empty instance
 * through CreateViewModel. The inherited Create method on ViewModelFactoryBase rejects a null
 * DeviceAggregate and loads the aggregate into that instance, and this is the path the parameters
 * document factory uses.
 */
using ConfigurationEditor.Application.Controllers;
using ConfigurationEditor.Application.Domain;
using ConfigurationEditor.Application.Services;
using ConfigurationEditor.Infrastructure.Adapters.ViewModels;
using ConfigurationEditor.Infrastructure.Services;
using EditorModule.MessageSystem;

namespace ConfigurationEditor.Infrastructure.Adapters.ViewModelFactories;

/// <summary>
/// Фабрика ViewModel параметров устройства.
/// </summary>
internal class DeviceParametersViewModelFactory : ViewModelFactoryBase<DeviceAggregate, DeviceConfigViewModel>
{
    private readonly IErrorChannel _errorChannel;
    private readonly INotificationService _notificationService;
    private readonly DeviceController _controller;
    private readonly IValidationService _validationService;

    /// <summary>
    /// Конструктор.
    /// </summary>
    /// <param name="controller">Контроллер устройства.</param>
    /// <param name="validationService">Сервис валидации.</param>
    /// <param name="notificationService">Сигнализатор.</param>
    /// <param name="errorChannel">Канал ошибок.</param>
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

    /// <inheritdoc/>
    public override DeviceConfigViewModel CreateViewModel()
    {
        // Each call returns a new instance that is not yet loaded, while the injected dependencies
        // are shared by every view model this factory makes.
        return new DeviceConfigViewModel(
            _controller,
            _validationService,
            _notificationService,
            _errorChannel);
    }
}
