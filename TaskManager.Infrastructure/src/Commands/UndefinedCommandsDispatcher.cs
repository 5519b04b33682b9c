/*
 * Implements the command dispatcher interface with both overloads throwing NotSupportedException.
 * The methods are not async, so the exception comes straight from the call and not through a
 * returned task.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Infrastructure.Commands
{
    public class UndefinedCommandsDispatcher : IDispatchCommand
    {
        public Task<string> SendAsync<TCommand>(TCommand command) where TCommand : ICommand
        {
            throw new NotSupportedException("cannot dispatch commands to undefined dispatcher");
        }

        public Task<string> SendAsync<TCommand>(IReadOnlyCollection<TCommand> commands) where TCommand : ICommand
        {
            throw new NotSupportedException("cannot dispatch commands to undefined dispatcher");
        }
    }
}
