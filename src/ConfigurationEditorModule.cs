using AgentModel.Contract;
using Avalonia.Controls.Templates;
using ConfigurationEditor.Application.Controllers;
using ConfigurationEditor.Application.Messages;
using ConfigurationEditor.Application.Services;
using ConfigurationEditor.Application.Services.DeviceOfflineInfo;
using ConfigurationEditor.DeviceCommunication;
using ConfigurationEditor.DeviceCommunication.DhcpServer;
using ConfigurationEditor.Infrastructure.Adapters;
using ConfigurationEditor.Infrastructure.Adapters.DocumentFactories;
using ConfigurationEditor.Infrastructure.Adapters.Presenters;
using ConfigurationEditor.Infrastructure.Adapters.ViewModelFactories;
using ConfigurationEditor.Infrastructure.Details.Views;
using ConfigurationEditor.Infrastructure.Services;
using EditorModule.MessageSystem;
using MessageBus;
using Microsoft.Extensions.DependencyInjection;

namespace ConfigurationEditor.Infrastructure;

/// <summary>
/// Точка входа модуля: редактор передаёт свои службы, модуль собирает контейнер и отдаёт
/// редактору фабрики документов, обработчик команд шины и шаблоны представлений.
/// </summary>
public sealed class ConfigurationEditorModule : IViewModelFactory, IDisposable
{
    private readonly ServiceProvider _services;

    /// <param name="errorChannel">Канал ошибок редактора для моделей представления.</param>
    /// <param name="errorAgent">Агент ошибок редактора для шины и агентов.</param>
    /// <param name="logAgent">Журнал редактора.</param>
    /// <param name="messageBus">Шина, по которой модуль сообщает редактору о своих событиях.</param>
    /// <param name="deviceGateway">Доступ к физическим устройствам.</param>
    /// <param name="dhcpServer">DHCP-сервер, назначающий устройствам IP-адреса.</param>
    public ConfigurationEditorModule(IErrorChannel errorChannel, IAgent<Exception> errorAgent, IAgent<LogMessage> logAgent,
        IAgent<object> messageBus, IDeviceGateway deviceGateway, IDhcpServer dhcpServer)
    {
        var services = new ServiceCollection();
        services.AddSingleton(errorChannel);
        services.AddSingleton(errorAgent);
        services.AddSingleton(logAgent);
        services.AddSingleton(messageBus);
        services.AddSingleton(deviceGateway);
        services.AddSingleton(dhcpServer);
        services.AddSingleton<IViewModelFactory>(this);
        services.AddSingleton<INotificationService, NotificationService>();
        services.AddSingleton<IValidationService, ValidationService>();
        services.AddSingleton<DeviceSearchService>();
        services.AddSingleton<IFindDevicesService>(sp => sp.GetRequiredService<DeviceSearchService>());
        services.AddSingleton<IGetDeviceConfigService>(sp => sp.GetRequiredService<DeviceSearchService>());
        services.AddSingleton<IDeviceOfflineInfoService>(
            new DeviceOfflineInfoService(Path.Combine(AppContext.BaseDirectory, "Devices")));
        services.AddSingleton<DeviceController>();
        services.AddSingleton<IDomainController>(sp => sp.GetRequiredService<DeviceController>());
        services.AddSingleton<PresenterManager>();
        services.AddSingleton<IReplyAgent<IPresenterManagerMessage>>(sp => sp.GetRequiredService<PresenterManager>());
        services.AddSingleton<DeviceOfflineViewModelFactory>();
        services.AddSingleton<DeviceParametersViewModelFactory>();
        services.AddSingleton<ConnectionSetupViewModelFactory>();
        services.AddSingleton<IDocumentFactoryV2, OnlineDeviceAddingDocumentFactory>();
        services.AddSingleton<IDocumentFactoryV2, DeviceOfflineDocumentFactory>();
        services.AddSingleton<IDocumentFactoryV2, DeviceParametersDocumentFactory>();
        services.AddSingleton<MessageAdapter>();
        _services = services.BuildServiceProvider();

        DocumentFactories = _services.GetServices<IDocumentFactoryV2>().ToList();
        MessageEndPoint = _services.GetRequiredService<MessageAdapter>();
    }

    /// <summary>
    /// Фабрики документов модуля; редактор находит нужную по её DocumentUrn.
    /// </summary>
    public IReadOnlyList<IDocumentFactoryV2> DocumentFactories { get; }

    /// <summary>
    /// Обработчик команд, которые редактор шлёт модулю по шине.
    /// </summary>
    public MessageEndPoint MessageEndPoint { get; }

    /// <summary>
    /// Шаблоны: какое представление показывать для документа модуля.
    /// </summary>
    public IReadOnlyList<IDataTemplate> ViewTemplates { get; } =
    [
        new FuncDataTemplate<MainPresenter>((_, _) => new MainView()),
        new FuncDataTemplate<DeviceOfflinePresenter>((_, _) => new DeviceOfflineView()),
        new FuncDataTemplate<DeviceParametersPresenter>((_, _) => new DeviceViewSelectorView())
    ];

    public T Create<T>() where T : class => ActivatorUtilities.CreateInstance<T>(_services);

    public void Dispose() => _services.Dispose();
}
