/*
 * A reply agent whose only addition is holding the IViewModelFactory given at construction and
 * exposing it, so that the online document factory can reach it through the agent.
 */
using ConfigurationEditor.Application.Messages;
using AgentModel;
using AgentModel.Contract;
using EditorModule.MessageSystem;

namespace ConfigurationEditor.Infrastructure.Adapters.Presenters;

internal class PresenterManager : BaseReplyAgent<IPresenterManagerMessage>
{
    private readonly IViewModelFactory _viewModelFactory;

    public PresenterManager(
        IAgent<Exception> errorHandler,
        IAgent<LogMessage> logAgent,
        IViewModelFactory viewModelFactory)
        : base(errorHandler, logAgent)
    {
        _viewModelFactory = viewModelFactory;
    }
    public IViewModelFactory ViewModelFactory => _viewModelFactory;
}
