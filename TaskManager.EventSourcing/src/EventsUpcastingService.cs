/*
 * Rewrites a stored event history into current shapes: the history is split into runs sharing a
 * version, read from the upper 32 bits of each event id, and each run goes event by event to the
 * derived class's Upcast. A null result keeps the event, any collection replaces it and an empty
 * one drops it. New events get ids in the same version, counting on from the run's size.
 */
using TaskManager.Common.Extensions.ArrayPool;
using System.Buffers;

namespace TaskManager.EventSourcing
{
    public abstract class EventsUpcastingService<TEntity> : IUpcastEvents<TEntity>
        where TEntity : IEventSourcedEntity
    {
        private class VersionEventIdGenerator : IGenerateNextEventId
        {
            private readonly int _version;
            private int _counter;

            public VersionEventIdGenerator(int version, int counter)
            {
                _version = version;
                _counter = counter;
            }

            /// <summary>
            /// Example: version 3 with a run of 2 events yields 3 × 4294967296 + 3 = 12884901891
            /// first; Interlocked keeps ids distinct across threads.
            /// </summary>
            public long GetNextId(IEvent @event)
            {
                var count = Interlocked.Increment(ref _counter);
                return _version * 0x100000000L + count;
            }
        }

        public IReadOnlyCollection<IEvent> Upcast(
            IReadOnlyCollection<IEvent> events)
        {
            var result = new List<IEvent>();
            var version = 0;
            var nextEventsBlock = new List<IEvent>();

            foreach (var @event in events)
            {
                var eventVersion = ExtractVersionPart(@event.EventId);

                // Versions must never decrease; the first run starts at version 0, so histories
                // beginning above 0 first upcast an empty run. Example: versions 1, 1, 2 give runs
                // {} at 0, {a, b} at 1 and {c} at 2.
                if (eventVersion < version)
                {
                    throw new InvalidOperationException(
                        "Events must be ordered by version ascending");
                }
                else if (eventVersion != version)
                {
                    result.AddRange(Upcast(nextEventsBlock, version));
                    version = eventVersion;
                    nextEventsBlock = new List<IEvent>();
                }
                nextEventsBlock.Add(@event);
            }

            result.AddRange(Upcast(nextEventsBlock, version));

            return result;
        }

        public IReadOnlyCollection<IEvent> Upcast(
            IReadOnlyCollection<IEvent> events,
            int version)
        {
            var pool = ArrayPool<IEvent>.Shared;

            IEvent[] buffer = null;

            try
            {
                var resultCounter = 0;
                var bufferSize = events.Count * 2;
                buffer = pool.Rent(bufferSize);
                IGenerateNextEventId idGenerator = new VersionEventIdGenerator(version, events.Count);

                var isUpcasted = false;

                // Each event is typed dynamic, so the call below is bound at run time from the
                // event's actual type.
                foreach (dynamic @event in events)
                {
                    IReadOnlyCollection<IEvent> upcastedEvents = Upcast(@event, idGenerator);

                    if (upcastedEvents is null)
                    {
                        // One spare slot is kept beyond the next write; bufferSize tracks the
                        // requested length, since Rent may hand back a longer array.
                        if (resultCounter + 1 >= bufferSize)
                        {
                            bufferSize *= 2;
                            pool.Resize(ref buffer, bufferSize);
                        }

                        buffer[resultCounter++] = @event;
                    }
                    else
                    {
                        var count = upcastedEvents.Count();

                        // Grows at least enough for all the events of this upcast.
                        if (resultCounter + count >= bufferSize)
                        {
                            // Example: bufferSize 4, resultCounter 3 and 5 new events give Max(8,
                            // 9) = 9.
                            bufferSize = Math.Max(bufferSize * 2, resultCounter + count + 1);
                            pool.Resize(ref buffer, bufferSize);
                        }

                        foreach (var upcastedEvent in upcastedEvents)
                        {
                            buffer[resultCounter++] = upcastedEvent;
                        }

                        isUpcasted = true;
                    }
                }

                // Nothing changed, so the input collection itself is returned instead of a copy.
                if (!isUpcasted)
                    return events;

                // Only filled slots are copied, as the rented array may be longer and hold entries
                // from earlier use.
                var result = new IEvent[resultCounter];

                Array.Copy(buffer, 0, result, 0, resultCounter);

                return result;
            }
            finally
            {
                pool.Return(buffer);
            }
        }

        private int ExtractVersionPart(long eventId) =>
            (int)(eventId / 0x100000000L);

        protected abstract IReadOnlyCollection<IEvent> Upcast(IEvent @event, IGenerateNextEventId eventIdGenerator);
    }
}
