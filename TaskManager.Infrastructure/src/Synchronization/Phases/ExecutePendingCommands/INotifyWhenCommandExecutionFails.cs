/*
 * Notifies about a read-only collection of commands whose execution failed.
 */
using System.Collections.Generic;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Infrastructure.Synchronization.Phases.ExecutePendingCommands;

public interface INotifyWhenCommandExecutionFails
{
    void Notify(IReadOnlyCollection<ICommand> commands);
}
