/*
 * Deletion phase that takes the remote stream heads and the synchronization context and returns a
 * non-generic PhaseResult.
 */
using TaskManager.Infrastructure.Synchronization.Phases.FetchRemoteChanges;

namespace TaskManager.Infrastructure.Synchronization.Phases.DeleteUnobtainableStreams;

public interface IDeleteUnobtainableStreamsPhase
{
    PhaseResult Execute(StreamTypesRemoteChanges remoteStreamsHeads, StateSynchronizationContext context);
}
