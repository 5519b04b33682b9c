/*
 * Declares the merge phase. It takes StreamTypesRemoteChanges together with the shared
 * StateSynchronizationContext, and returns a PhaseResult that carries StreamTypesRemoteChanges.
 */
using TaskManager.Infrastructure.Synchronization.Phases.FetchRemoteChanges;

namespace TaskManager.Infrastructure.Synchronization.Phases.MergeRemoteChanges;

public interface IMergeRemoteChangesPhase
{
    PhaseResult<StreamTypesRemoteChanges> Execute(
        StreamTypesRemoteChanges remoteChanges,
        StateSynchronizationContext context);
}
