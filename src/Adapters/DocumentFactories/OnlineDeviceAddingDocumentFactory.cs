/*
 * Opens the online device-adding tab by creating a MainPresenter with the IViewModelFactory taken
 * from PresenterManager. The manager arrives as an IReplyAgent and is cast to PresenterManager, so
 * any other implementation throws InvalidCastException in the constructor.
 */
using ConfigurationEditor.Infrastructure.Adapters.Presenters;
using EditorModule.MessageSystem;
using ConfigurationEditor.Application.Messages;
using AgentModel.Contract;

namespace ConfigurationEditor.Infrastructure.Adapters.DocumentFactories;

/// <summary>
/// Фабрика по созданию online документов представлений.
/// </summary>
internal class OnlineDeviceAddingDocumentFactory : IDocumentFactoryV2
{
    private readonly PresenterManager _presenterManager;
    private readonly Dictionary<Guid, MainPresenter> _presenters = [];

    /// <inheritdoc/>
    public UniformResourceName.Urn DocumentUrn { get; } = new(Application.Constants.NamespaceIdentifier,
        "online_device_adding_editor.extension");

    /// <summary>
    /// Конструктор.
    /// </summary>    
    public OnlineDeviceAddingDocumentFactory(IReplyAgent<IPresenterManagerMessage> presenterManager)
    {
        _presenterManager = (PresenterManager)presenterManager;
    }

    /// <inheritdoc/>
    public Task<TabDocument> CreateDocument(Guid componentUId)
    {
        // Получаем ViewModelFactory из PresenterManager
        var viewModelFactory = _presenterManager.ViewModelFactory;

        // A null factory is reported as InvalidOperationException before any presenter is built.
        if (viewModelFactory is null)
        {
            throw new InvalidOperationException("ViewModelFactory is null in PresenterManager. This indicates that IViewModelFactory was not properly registered in DI container.");
        }

        var presenter = new MainPresenter(componentUId, viewModelFactory);
        // Every call builds a new presenter and stores it under the id, replacing any presenter
        // kept from an earlier call.
        _presenters[componentUId] = presenter;

        return Task.FromResult<TabDocument>(presenter);
    }
}
