/*
 * Sends one command or a collection with its source; CommandsBus returns one batch id string
 * encoding every queued command's id.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TaskManager.EventSourcing.Commands
{
    public interface ICommandsBus
    {
        Task<string> SendAsync<TCommand>(TCommand command, ICommandSource source)
            where TCommand : ICommand;

        Task<string> SendAsync<TCommand>(IReadOnlyCollection<TCommand> command, ICommandSource source)
            where TCommand : ICommand;
    }
}
