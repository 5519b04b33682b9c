/*
 * Turns per-stream-name change statuses into the RequestedStreamEventsVersionRange requests that
 * IFetchRemoteEventsList takes.
 */
using System.Collections.Generic;
using TaskManager.Infrastructure.Remoting;
using TaskManager.Infrastructure.Synchronization.Phases.FetchRemoteChanges.RemoteStreams;

namespace TaskManager.Infrastructure.Synchronization.Phases.FetchRemoteChanges;

public interface IBuildRemoteStreamsEventsRangesRequests
{
    IEnumerable<RequestedStreamEventsVersionRange> Build(StreamsChangesStatusByStreamName streamsChanges);
}
