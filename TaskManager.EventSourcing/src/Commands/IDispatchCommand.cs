/*
 * Sends one command or a collection and returns a string, like ICommandsBus but without a command
 * source argument.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TaskManager.EventSourcing.Commands
{
    public interface IDispatchCommand
    {
        Task<string> SendAsync<TCommand>(TCommand command)
            where TCommand : ICommand;

        Task<string> SendAsync<TCommand>(IReadOnlyCollection<TCommand> commands)
            where TCommand : ICommand;
    }
}
