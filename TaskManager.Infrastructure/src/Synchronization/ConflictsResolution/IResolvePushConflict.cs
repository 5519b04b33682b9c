/*
 * Resolves a push conflict from three inputs, the push-local-changes phase result, the
 * fetch-remote-changes phase result and the synchronization context, and returns a bool.
 */
using TaskManager.Infrastructure.Synchronization.Phases;
using TaskManager.Infrastructure.Synchronization.Phases.FetchRemoteChanges;
using TaskManager.Infrastructure.Synchronization.Phases.PushChanges;

namespace TaskManager.Infrastructure.Synchronization.ConflictsResolution;

public interface IResolvePushConflict
{
    bool Resolve(
        PhaseResult<IPushChangesData> pushLocalChangesResult,
        PhaseResult<StreamTypesRemoteChanges> fetchChangesResult,
        StateSynchronizationContext context);
}
