/*
 * Declares a check over StreamTypesRemoteChanges that reports, as a bool, whether those changes
 * are applicable.
 */
using TaskManager.Infrastructure.Synchronization.Phases.FetchRemoteChanges;

namespace TaskManager.Infrastructure.Synchronization.Phases.MergeRemoteChanges;

public interface ICheckRemoteChangesApplicability
{
    bool EnsureChangesAreApplicable(StreamTypesRemoteChanges remoteChanges);
}
