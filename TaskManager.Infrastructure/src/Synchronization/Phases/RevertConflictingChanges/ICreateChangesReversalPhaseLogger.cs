/*
 * Declares a factory that supplies the ILogger for the changes reversal phase.
 */
using Microsoft.Extensions.Logging;

namespace TaskManager.Infrastructure.Synchronization.Phases.RevertConflictingChanges;

public interface ICreateChangesReversalPhaseLogger
{
    ILogger Create();
}
