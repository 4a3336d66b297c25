/*
 * Creates the online device adding document. The injected reply agent is used as a
 * PresenterManager only to reach its view model factory. Each CreateDocument call builds a new
 * MainPresenter from that factory and records it in a per-component dictionary, overwriting any
 * earlier presenter for the same id.
 */
using ConfigurationEditor.Application;
using ConfigurationEditor.Application.Messages;
using ConfigurationEditor.Infrastructure.Adapters.Presenters;
using EditorModule.MessageSystem;
using UniformResourceName;

namespace ConfigurationEditor.Infrastructure.Adapters.DocumentFactories;

/// <summary>
/// Фабрика для создания документов добавления устройств в онлайн режиме.
/// </summary>
internal class OnlineDeviceAddingDocumentFactory : IDocumentFactoryV2
{
    public Urn DocumentUrn { get; } = new(Constants.NamespaceIdentifier, "online_device_adding_editor.extension");

    private readonly PresenterManager _presenterManager;
    private readonly Dictionary<Guid, MainPresenter> _presenters = new();

    public OnlineDeviceAddingDocumentFactory(IReplyAgent<IPresenterManagerMessage> presenterManager)
    {
        // The cast throws InvalidCastException at construction if the agent is not a
        // PresenterManager.
        _presenterManager = (PresenterManager)presenterManager;
    }
    public Task<TabDocument?> CreateDocument(Guid componentUId)
    {
        _presenters.TryGetValue(componentUId, out var presenter);

        // Получаем ViewModelFactory из PresenterManager
        var viewModelFactory = _presenterManager.ViewModelFactory;
        if (viewModelFactory is null)
        {
            throw new InvalidOperationException("ViewModelFactory is null in PresenterManager. This indicates that IViewModelFactory was not properly registered in DI container.");
        }

        presenter = new MainPresenter(componentUId, viewModelFactory);
        // Indexer assignment replaces an existing entry instead of throwing on a duplicate id.
        _presenters[componentUId] = presenter;

        return Task.FromResult<TabDocument?>(presenter);
    }
}
