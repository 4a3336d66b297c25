using AgentModel.Contract;
using Avalonia.Controls.Templates;
using ConfigurationEditor.Application.Services;
using ConfigurationEditor.Infrastructure.Adapters;
using ConfigurationEditor.Infrastructure.Services;
using EditorModule.MessageSystem;
using Microsoft.Extensions.DependencyInjection;

namespace ConfigurationEditor.Infrastructure;

/// <summary>
/// Точка входа модуля: редактор передаёт свои службы, модуль собирает контейнер и отдаёт
/// редактору фабрики документов, обработчик команд шины и шаблоны представлений.
/// </summary>
public sealed class ConfigurationEditorModule : IViewModelFactory, IDisposable
{
    private readonly ServiceProvider _services;

    public ConfigurationEditorModule(IErrorChannel errorChannel, IAgent<Exception> errorAgent, IAgent<LogMessage> logAgent)
    {
        var services = new ServiceCollection();
        services.AddSingleton(errorChannel);
        services.AddSingleton(errorAgent);
        services.AddSingleton(logAgent);
        services.AddSingleton<IViewModelFactory>(this);
        services.AddSingleton<INotificationService, NotificationService>();
        _services = services.BuildServiceProvider();
    }

    /// <summary>
    /// Фабрики документов модуля; редактор находит нужную по её DocumentUrn.
    /// </summary>
    public IReadOnlyList<IDocumentFactoryV2> DocumentFactories { get; } = [];

    /// <summary>
    /// Шаблоны: какое представление показывать для документа модуля.
    /// </summary>
    public IReadOnlyList<IDataTemplate> ViewTemplates { get; } = [];

    public T Create<T>() where T : class => ActivatorUtilities.CreateInstance<T>(_services);

    public void Dispose() => _services.Dispose();
}
