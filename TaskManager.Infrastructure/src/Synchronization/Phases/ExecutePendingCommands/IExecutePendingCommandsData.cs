/*
 * Outcome of running pending commands, split into read-only collections of succeeded and failed
 * commands.
 */
using System.Collections.Generic;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Infrastructure.Synchronization.Phases.ExecutePendingCommands;

public interface IExecutePendingCommandsData
{
    IReadOnlyCollection<ICommand> SucceededCommands { get; }

    IReadOnlyCollection<ICommand> FailedCommands { get; }
}
