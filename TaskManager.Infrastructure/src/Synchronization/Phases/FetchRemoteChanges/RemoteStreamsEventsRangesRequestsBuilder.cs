/*
 * Turns remote change status into event range requests, one per changed stream head, visiting
 * streams in mapper registry order.
 */
using System.Collections.Generic;
using TaskManager.EventSourcing.Store;
using TaskManager.Infrastructure.Remoting;
using TaskManager.Infrastructure.Synchronization.Phases.FetchRemoteChanges.RemoteStreams;

namespace TaskManager.Infrastructure.Synchronization.Phases.FetchRemoteChanges
{
    public class RemoteStreamsEventsRangesRequestsBuilder : IBuildRemoteStreamsEventsRangesRequests
    {
        private readonly IEventStreamMappersRegistry _eventStreamMappers;

        public RemoteStreamsEventsRangesRequestsBuilder(IEventStreamMappersRegistry eventStreamMappers)
        {
            _eventStreamMappers = eventStreamMappers;
        }

        /// <summary>
        /// Lazy iterator: nothing runs until enumeration, and each enumeration repeats the lookups.
        /// Streams with no entry or marked up to date are skipped.
        /// </summary>
        public IEnumerable<RequestedStreamEventsVersionRange> Build(StreamsChangesStatusByStreamName streamsChanges)
        {
            foreach (var streamMapper in _eventStreamMappers.GetAll())
            {
                var streamChanges = streamsChanges.GetByStreamName(streamMapper.StreamName);
                if (streamChanges == null || streamChanges.IsUpToDate)
                    continue;

                // FromVersion starts after the local version, so stored events are not requested
                // again; for example, local version 3 and remote version 7 request versions 4
                // through 7 for that stream key.
                foreach (var streamHeadChange in streamChanges.ChangedStreamsHeads)
                    yield return new RequestedStreamEventsVersionRange
                    {
                        FromVersion = streamHeadChange.LocalVersion + 1,
                        ToVersion = streamHeadChange.RemoteVersion,
                        StreamId = streamHeadChange.StreamHead.StreamKey
                    };
            }
        }
    }
}
