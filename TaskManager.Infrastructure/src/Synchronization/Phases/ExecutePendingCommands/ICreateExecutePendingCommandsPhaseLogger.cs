/*
 * Creates the ILogger for the pending-commands execution phase.
 */
using Microsoft.Extensions.Logging;

namespace TaskManager.Infrastructure.Synchronization.Phases.ExecutePendingCommands;

public interface ICreateExecutePendingCommandsPhaseLogger
{
    ILogger Create();
}
