/*
 * Runs pending commands for a synchronization context, with or without an IProfileHandlingStrategy
 * that decides which profiles are allowed. Both overloads return the succeeded and failed
 * commands.
 */
using TaskManager.Application;

namespace TaskManager.Infrastructure.Synchronization.Phases.ExecutePendingCommands;

public interface IExecutePendingCommandsPhase
{
    PhaseResult<IExecutePendingCommandsData> Execute(IProfileHandlingStrategy profileHandlingStrategy, StateSynchronizationContext context);

    PhaseResult<IExecutePendingCommandsData> Execute(StateSynchronizationContext stateSynchronizationContext);
}
