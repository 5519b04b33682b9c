/*
 * Broadcasts synchronization status from three inputs: server online state, which may be null;
 * whether the user has credentials; and an old-app-version flag that defaults to false.
 */
using TaskManager.Common;
using TaskManager.Infrastructure.Synchronization.Phases.FetchRemoteChanges.LocalStreams;
using TaskManager.Infrastructure.Synchronization.StateChanges;

namespace TaskManager.Infrastructure.Synchronization;

public interface IBroadcastSynchronizationStatus
{
    void Broadcast(bool? isServerOnline, bool userHasCredentials, bool userHasOldAppVersion = false);
}
