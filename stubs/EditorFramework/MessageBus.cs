// Stand-in for the shell's message bus (not this project's code): an endpoint dispatches a command
// to the handler registered for its type; the handler replies on the command header's result channel.
using AgentModel.Contract;

namespace MessageBus
{
    /// <summary>A command or query sent over the bus.</summary>
    public abstract class BusMessage
    {
        public Guid CorrelationId { get; init; }

        public MessageHeader Header { get; init; } = new();
    }

    /// <summary>What travels with a message: where its result goes.</summary>
    public sealed class MessageHeader
    {
        public ResultChannel ResultChannel { get; init; } = new();
    }

    /// <summary>Receives the one result of a message.</summary>
    public sealed class ResultChannel : IAgent<object>
    {
        private readonly TaskCompletionSource<object> _result = new(TaskCreationOptions.RunContinuationsAsynchronously);

        public Task<object> Result => _result.Task;

        public Task Send(object message)
        {
            _result.TrySetResult(message);
            return Task.CompletedTask;
        }
    }

    /// <summary>Routes each message to the handler registered for its type.</summary>
    public abstract class MessageEndPoint
    {
        private readonly Dictionary<Type, Func<BusMessage, Task>> _handlers = new();

        protected void RegisterCommandHandler<T>(Func<T, Task> handler) where T : BusMessage
            => _handlers[typeof(T)] = message => handler((T)message);

        /// <summary>Runs the handler for the message; what it throws goes to UnhandledError.</summary>
        public async Task Dispatch(BusMessage message)
        {
            if (!_handlers.TryGetValue(message.GetType(), out var handler))
            {
                await UnhandledError(new InvalidOperationException($"No handler for {message.GetType().Name}."));
                return;
            }

            try
            {
                await handler(message);
            }
            catch (Exception e)
            {
                await UnhandledError(e);
            }
        }

        public abstract Task UnhandledError(Exception exception);
    }
}
