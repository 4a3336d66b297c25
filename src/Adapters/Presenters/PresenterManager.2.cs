using AgentModel;
using AgentModel.Contract;
using ConfigurationEditor.Application.Messages;

namespace ConfigurationEditor.Infrastructure.Adapters.Presenters;

/// <summary>
/// Агент управления Presenter-ами, предоставляющий доступ к фабрике viewModels.
/// </summary>
internal class PresenterManager(
    IAgent<Exception> errorHandler,
    IAgent<LogMessage> logAgent,
    IViewModelFactory viewModelFactory)
    : BaseReplyAgent<IPresenterManagerMessage>(errorHandler, logAgent: logAgent)
{
    /// <summary>
    /// This agent only carries the view model factory. OnlineDeviceAddingDocumentFactory casts to
    /// this type to read it.
    /// </summary>
    private readonly IViewModelFactory _viewModelFactory = viewModelFactory;

    /// <summary>
    /// Фабрика viewModels можно получить через этот геттер.
    /// </summary>
    public IViewModelFactory ViewModelFactory => _viewModelFactory;
}
