/*
 * Connects message-bus commands to the domain controller. The constructor registers one handler
 * per command or query type with the MessageEndPoint base. Each handler calls a protected virtual
 * Execute method that forwards to IDomainController, then sends a result object back on the
 * command's Header.ResultChannel. Exceptions in the add and open handlers, and any passed to
 * UnhandledError, go to the injected error agent; the two injected references are the only state.
 */
using AgentModel.Contract;
using ConfigurationEditor.Application.Controllers;
using ConfigurationEditor.Application.Domain;
using ConfigurationEditor.Infrastructure.Adapters.Enums;
using ConfigurationEditor.Infrastructure.Properties;
using ConfigurationEditor.Messages;
using ConfigurationEditor.Messages.Commands;
using ConfigurationEditor.Messages.CommandResults;
using ConfigurationEditor.Messages.Queries;
using MessageBus;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using static ConfigurationEditor.Application.Properties.ExceptionMessages;

namespace ConfigurationEditor.Infrastructure.Adapters;

    internal class MessageAdapter : MessageEndPoint
    {
        /// <summary>
        /// Receives exceptions caught by the add and open handlers and those given to
        /// UnhandledError; in those cases nothing is sent on the result channel.
        /// </summary>
        readonly IAgent<Exception> _errorHandler;
        readonly IDomainController _controller;

        public MessageAdapter(IAgent<Exception> errorHandler, IDomainController controller)
        {
            _errorHandler = errorHandler;
            _controller = controller;

            RegisterCommandHandler<AddNewDeviceCommand>(HandleAddNewDevice);
            RegisterCommandHandler<OpenDeviceFromFileCommand>(HandleOpenFromFile);
            RegisterCommandHandler<ResetCommand>(HandleReset);
            RegisterCommandHandler<SaveDeviceCommand>(HandleSave);
            RegisterCommandHandler<GetTagMapQuery>(HandleGetTagMapQuery);
            RegisterCommandHandler<RemoveDeviceCommand>(HandleRemove);
            RegisterCommandHandler<RollbackChangesCommand>(HandleRollback);
        }

        private async Task HandleAddNewDevice(AddNewDeviceCommand command)
        {
            try
            {
                var result = ExecuteAddNewDevice(command);
                // Reached only when the controller call returned; if either the add or this Send
                // throws, the catch hands the exception to the error agent and the caller gets no
                // result.
                await command.Header.ResultChannel.Send(result);
            }
            catch (Exception e)
            {
                await _errorHandler.Send(e);
            }
        }

        internal async Task HandleOpenFromFile(OpenDeviceFromFileCommand command)
        {
            try
            {
                ExecuteOpenFromFile(command);

                // The lookup runs after ExecuteOpenFromFile has returned and reads what the
                // controller holds under the command's CorrelationId. A missing entry, or one that
                // is not a DeviceAggregate, becomes an InvalidOperationException with the
                // ComponentNotFound text, which the catch below forwards like any other error.
                var aggregate = _controller.Find(command.CorrelationId)
                                           as DeviceAggregate ?? throw new InvalidOperationException(
                                               string.Format(ComponentNotFound, command.CorrelationId));

                var factoryName = aggregate.GetFactoryName();


                // The reply echoes the command's CorrelationId and carries the aggregate's
                // instance and factory names.
                var result = new OpenDeviceFromFileResult
                {
                    CorrelationId = command.CorrelationId,
                    DeviceName = aggregate.InstanceName,
                    FactoryName = factoryName
                };

                await command.Header.ResultChannel.Send(result);
            }
            catch (Exception e)
            {
                await _errorHandler.Send(e);
            }
        }

        internal async Task HandleReset(ResetCommand command)
        {
            // This handler and the four after it have no try/catch: if the Execute call throws,
            // the method exits before sending, so a result with IsFailure false is only sent after
            // the controller call returned.
            ExecuteReset(command);

            var result = new ResetResult() { IsFailure = false };

            await command.Header.ResultChannel.Send(result);
        }

        internal async Task HandleSave(SaveDeviceCommand command)
        {
            ExecuteSave(command);

            await command.Header.ResultChannel.Send(new SaveDeviceResult()
                                                    {
                                                        CorrelationId = command.CorrelationId,
                                                        IsFailure = false
                                                    });
        }

        internal async Task HandleRollback(RollbackChangesCommand command)
        {
            ExecuteRollback(command);

            await command.Header.ResultChannel.Send(new RollbackChangesResult() { IsFailure = false });
        }

        internal async Task HandleGetTagMapQuery(GetTagMapQuery command)
        {
            var executionResult = ExecuteGetTagMapQuery(command);

            // The controller returns the tag map as a string, which is wrapped in a TagMap and
            // then in a GetTagMapResponse.
            await command.Header.ResultChannel.Send(new GetTagMapResponse(new TagMap(executionResult)));
        }

        internal async Task HandleRemove(RemoveDeviceCommand command)
        {
            ExecuteRemove(command);

            await command.Header.ResultChannel.Send(new RemoveDeviceResult()
                                                    {
                                                        CorrelationId = command.CorrelationId,
                                                        IsFailure = false
                                                    });
        }

        /// <summary>
        /// Each Execute method is a one-line forward to the controller; the handlers reach the
        /// controller only through these, so overriding one changes what a command does while the
        /// reply logic stays the same.
        /// </summary>
        protected virtual AddNewDeviceResult ExecuteAddNewDevice(AddNewDeviceCommand command)
            => _controller.AddNewDevice(command);

        protected internal virtual void ExecuteOpenFromFile(OpenDeviceFromFileCommand command)
            => _controller.Open(command);

        protected internal virtual void ExecuteReset(ResetCommand command) => _controller.Reset();

        protected internal virtual void ExecuteSave(SaveDeviceCommand command) => _controller.Save(command.CorrelationId);

        protected internal virtual string ExecuteGetTagMapQuery(GetTagMapQuery command)
            => _controller.GetTagMapQuery(command.CorrelationId);

        protected internal virtual void ExecuteRemove(RemoveDeviceCommand command)
            => _controller.Remove(command.CorrelationId);

        protected internal virtual void ExecuteRollback(RollbackChangesCommand command)
            => _controller.Rollback(command.CorrelationId);

        public override Task UnhandledError(Exception exception) => _errorHandler.Send(exception);
}
