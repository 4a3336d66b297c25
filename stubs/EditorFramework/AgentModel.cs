// Stand-in for the shell's agent model (not this project's code): called members only.
using AgentModel.Contract;

namespace AgentModel.Contract
{
    /// <summary>Receives messages of one type.</summary>
    public interface IAgent<in T>
    {
        Task Send(T message);
    }

    /// <summary>An agent that other agents may reply to.</summary>
    public interface IReplyAgent<in T> : IAgent<T>
    {
    }

    /// <summary>A line for the shell's log.</summary>
    public record LogMessage(string Message);
}

namespace AgentModel
{
    /// <summary>Base of an agent; a message no subclass handles is logged.</summary>
    public abstract class BaseReplyAgent<T> : IReplyAgent<T>
    {
        private readonly IAgent<LogMessage> _logAgent;

        protected BaseReplyAgent(IAgent<Exception> errorHandler, IAgent<LogMessage> logAgent) => _logAgent = logAgent;

        public virtual Task Send(T message) => _logAgent.Send(new LogMessage($"{GetType().Name}: {message}"));
    }
}
