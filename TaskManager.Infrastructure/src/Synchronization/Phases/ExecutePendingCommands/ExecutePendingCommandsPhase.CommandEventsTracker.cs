/*
 * Collects the events one command stores and hands them back as one consolidated
 * CommandEventsStreams. The events are keyed by stream name and then by stream id. The event store
 * calls EventStored once or more per stream while the command runs, and each call merges its
 * events into the matching StreamEvents record and widens its version range. GetCommandEvents is
 * read afterwards and walks the streams in stream mapper order, then by stream id, then by event
 * id, so the output does not depend on the order events were stored in. The mapper order lives in
 * a static field that all instances share.
 */
namespace TaskManager.Infrastructure.Synchronization.Phases.ExecutePendingCommands;

using System.Collections.ObjectModel;
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Commands;
using TaskManager.EventSourcing.Store;
using CommandEventsStreams = TaskManager.Infrastructure.Commands.CommandEventsStreams;

public partial class ExecutePendingCommandsPhase 
{
    private class CommandEventsTracker : ITrackStoredEvents
    {
        /// <summary>
        /// Shared result for a tracker that saw no events; GetCommandEvents returns this same
        /// instance every time instead of allocating a new one.
        /// </summary>
        private static readonly CommandEventsStreams EmptyStreams = new(
            new ReadOnlyCollection<IEvent>(Array.Empty<IEvent>()),
            new ReadOnlyCollection<CommandEventsStream>(Array.Empty<CommandEventsStream>())
        );

        /// <summary>
        /// The outer key is the stream name and the inner key is the stream id; lookups in the
        /// inner dictionary use the key type's own equality.
        /// </summary>
        private readonly Dictionary<string, Dictionary<IIdentityEntity, StreamEvents>> _eventsByStreamName;
        /// <summary>
        /// Static: the first instance constructed sets it and every later instance reuses it, so
        /// the streamMappers passed to later constructors are not read.
        /// </summary>
        private static IEnumerable<IMapEventStream> _streamMappers;

        public CommandEventsTracker(IEnumerable<IMapEventStream> streamMappers)
        {
            _eventsByStreamName = new Dictionary<string, Dictionary<IIdentityEntity, StreamEvents>>();
            
            if (_streamMappers == null)
            {
                // Sorted once with PingStreamMappersOrder.Comparer and materialized with ToList,
                // so GetCommandEvents can enumerate it many times.
                _streamMappers = streamMappers.OrderBy(x => x, PingStreamMappersOrder.Comparer).ToList();
            }
        }
        
        /// <summary>
        /// Merges one store call into the tracked state and completes synchronously; streamName and
        /// typeDiscriminator must not be null.
        /// </summary>
        public Task EventStored(IEnumerable<IEvent> events, IIdentityEntity streamId, string streamName, Type streamType, string typeDiscriminator, int unmutatedVersion, int mutatedVersion, long commandId)
        {
            #region preconditions

            Assert.ArgumentNotNull<ArgumentRequired>(streamName, nameof(streamName));
            Assert.ArgumentNotNull<ArgumentRequired>(typeDiscriminator, nameof(typeDiscriminator));

            #endregion

            if (!_eventsByStreamName.TryGetValue(streamName, out var eventsByStreamId))
            {
                eventsByStreamId = new Dictionary<IIdentityEntity, StreamEvents>();
                _eventsByStreamName.Add(streamName, eventsByStreamId);
                
            }

            if (!eventsByStreamId.TryGetValue(streamId, out var streamEvents))
            {
                // On the first call for a stream the events are copied into a new list, so later
                // AddRange calls never touch the caller's sequence.
                streamEvents = new StreamEvents
                {
                    StreamId = streamId,
                    TypeDiscriminator = typeDiscriminator,
                    StreamName = streamName,
                    Events = new(events),
                    MutatedVersion = mutatedVersion,
                    UnmutatedVersion = unmutatedVersion
                };
                eventsByStreamId.Add(streamId, streamEvents);
            }
            else
            {
                // Later calls widen the range: the lowest unmutated version and the highest
                // mutated version win. Example: calls with (3,4) and then (4,5) leave
                // UnmutatedVersion 3 and MutatedVersion 5. The typeDiscriminator of later calls is
                // ignored.
                if (streamEvents.UnmutatedVersion > unmutatedVersion)
                    streamEvents.UnmutatedVersion = unmutatedVersion;
                if (streamEvents.MutatedVersion < mutatedVersion)
                    streamEvents.MutatedVersion = mutatedVersion;
                streamEvents.Events.AddRange(events);
            }
            
            return Task.CompletedTask;
        }

        /// <summary>
        /// Method return consolidated events grouped by stream are ordered by stream mappers order
        /// </summary>
        public CommandEventsStreams GetCommandEvents()
        {
            // With no stored events at all, the shared empty instance is returned.
            if (!_eventsByStreamName.Any())
            {
                return EmptyStreams;
            }

            var resultEvents = new List<IEvent>();
            var resultVersions = new List<CommandEventsStream>();
            // Streams whose name has no matching mapper are left out of the result, and mappers
            // with no stored events add nothing.
            foreach (var mapper in _streamMappers)
            {
                if (_eventsByStreamName.TryGetValue(mapper.StreamName, out var events))
                {
                    // Within one stream name, streams are ordered by their identity Value using a
                    // case-insensitive ordinal comparison, so the order is the same on every run.
                    foreach (var eventsByStreamId in events.Keys.OrderBy(x => x.Value, StringComparer.OrdinalIgnoreCase))
                    {
                        if (events.TryGetValue(eventsByStreamId, out var streamEvents))
                        {
                            // Each stream's events are sorted by EventId, and the same sorted list
                            // goes into both the flat event list and that stream's
                            // CommandEventsStream, so the two views agree.
                            var orderedStreamEvents = streamEvents.Events.OrderBy(e => e.EventId).ToList();
                            resultEvents.AddRange(orderedStreamEvents);
                            resultVersions.Add(new CommandEventsStream(
                                streamEvents.StreamId,
                                streamEvents.TypeDiscriminator,
                                streamEvents.StreamName,
                                orderedStreamEvents,
                                streamEvents.UnmutatedVersion, 
                                streamEvents.MutatedVersion
                                ));
                        }
                    }
                }
            }

            // The flat list joins the streams in the order built above, and resultVersions holds
            // one entry for each stream included.
            return new CommandEventsStreams(resultEvents, resultVersions);
            
        }
        

        /// <summary>
        /// Mutable accumulator for a single stream while the command runs.
        /// </summary>
        private class StreamEvents
        {
            public IIdentityEntity StreamId { get; set; }
            public string StreamName { get; set; }
            public string TypeDiscriminator { get; set; }
            public List<IEvent> Events { get; set; }
            public int UnmutatedVersion { get; set; }
            public int MutatedVersion { get; set; }
        }
    }
}
