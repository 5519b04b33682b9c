/*
 * Declares a factory that supplies the ILogger for the merge remote changes phase.
 */
using Microsoft.Extensions.Logging;

namespace TaskManager.Infrastructure.Synchronization.Phases.MergeRemoteChanges;

public interface ICreateMergeRemoteChangesPhaseLogger
{
    ILogger Create();
}
