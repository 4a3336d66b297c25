/*
 * Builds a fresh view model for the tab that adds an offline device, handing it the device
 * controller, the offline-info service and the error channel that this factory was constructed
 * with. The offline document factory calls CreateViewModel once per opened tab, so tabs never
 * share a view model instance.
 */
using ConfigurationEditor.Application.Controllers;
using ConfigurationEditor.Application.Services.DeviceOfflineInfo;
using ConfigurationEditor.Infrastructure.Adapters.ViewModels;
using EditorModule.MessageSystem;

namespace ConfigurationEditor.Infrastructure.Adapters.ViewModelFactories;

/// <summary>
/// Фабрика ViewModel добавления offline устройства.
/// </summary>
internal class DeviceOfflineViewModelFactory
{
    private readonly IDeviceOfflineInfoService _offlineService;
    private readonly DeviceController _controller;
    private readonly IErrorChannel _errorChannel;

    /// <summary>
    /// Конструктор.
    /// </summary>
    /// <param name="controller">Контроллер устройства.</param>
    /// <param name="offlineService">Сервис офлайн информации устройства.</param>
    /// <param name="errorChannel">Канал ошибок.</param>
    public DeviceOfflineViewModelFactory(
        IDomainController controller,
        IDeviceOfflineInfoService offlineService,
        IErrorChannel errorChannel)
    {
        _errorChannel = errorChannel;
        _offlineService = offlineService;
        // The controller arrives as IDomainController but is cast to DeviceController, so passing
        // any other controller type throws InvalidCastException during construction.
        _controller = (DeviceController)controller;
    }

    /// <summary>
    /// Создать экземпляр ViewModel нового устройства.
    /// </summary>
    /// <returns>Новый экземпляр ViewModel устройства.</returns>
    public DeviceOfflineViewModel CreateViewModel()
    {
        return new DeviceOfflineViewModel(
            _controller,
            _offlineService,
            _errorChannel);
    }
}
