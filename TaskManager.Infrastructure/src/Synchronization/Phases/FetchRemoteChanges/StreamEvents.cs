/*
 * Result of fetching one stream's events, made only through three factories: not fetched, success
 * or failed. Only the success form sets Events and Count, and the others leave Events null and
 * Count 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TaskManager.EventSourcing;

namespace TaskManager.Infrastructure.Synchronization.Phases.FetchRemoteChanges
{
    public sealed class StreamEvents
    {
        private EventsFetchStatus _status;

        public IEvent[] Events { get; private set; }

        public bool HasAnyEvents { get; private set; }

        /// <summary>
        /// True only for the Success factory; NotFetched and Failed both give false.
        /// </summary>
        public bool FetchedSuccessfully => _status == EventsFetchStatus.Success;

        public int Count { get; private set; }

        public static StreamEvents NotFetched()
        {
            return new StreamEvents
            {
                _status = EventsFetchStatus.NotFetched,
                HasAnyEvents = false
            };
        }

        public static StreamEvents Success(IEnumerable<IEvent> events)
        {
            if (events == null)
                throw new ArgumentNullException(nameof(events), "Events cannot be null when constructing success StreamEventsData");

            // An array is kept as given rather than copied; any other sequence is read once into a
            // new array.
            var rangeEvents = events as IEvent[] ?? events.ToArray();
            return new StreamEvents
            {
                _status = EventsFetchStatus.Success,
                Events = rangeEvents,
                HasAnyEvents = rangeEvents.Any(),
                Count = rangeEvents.Length
            };
        }

        public static StreamEvents Failed()
        {
            return new StreamEvents
            {
                _status = EventsFetchStatus.Error,
                HasAnyEvents = false
            };
        }
    }
}
