/*
 * Policy-level counterpart to IResolvePushConflict with an identical Resolve signature, so an
 * implementation can forward all three arguments to a resolver unchanged.
 */
using TaskManager.Infrastructure.Synchronization.Phases;
using TaskManager.Infrastructure.Synchronization.Phases.FetchRemoteChanges;
using TaskManager.Infrastructure.Synchronization.Phases.PushChanges;

namespace TaskManager.Infrastructure.Synchronization.ConflictsResolution;

public interface IResolvePushConflictPolicy
{
    bool Resolve(
        PhaseResult<IPushChangesData> pushLocalChangesResult,
        PhaseResult<StreamTypesRemoteChanges> fetchChangesResult,
        StateSynchronizationContext context);
}
