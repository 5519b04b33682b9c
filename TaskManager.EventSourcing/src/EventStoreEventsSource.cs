/*
 * Publishes four incrementing counters about storing events under one EventSource name, reached
 * through the shared Instance; each public method bumps exactly one counter.
 */
using System.Diagnostics.Tracing;

namespace TaskManager.EventSourcing
{
    /// <summary>
    /// Listeners find these counters by this source name.
    /// </summary>
    [EventSource(Name = SOURCE_NAME)]
    public class EventStoreEventsSource : EventSource
    {
        public const string SOURCE_NAME = "ping-events-store";

        /// <summary>
        /// The constructor is private, so this single instance owns the event source and its
        /// counters.
        /// </summary>
        public static readonly EventStoreEventsSource Instance = new();

        private readonly IncrementingEventCounter _noPermissionsStoreEventsCounter;
        private readonly IncrementingEventCounter _conflictedStoreEventsCounter;
        private readonly IncrementingEventCounter _storedEventsCounter;
        private readonly IncrementingEventCounter _successfulStoreEventsCounter;

        /// <summary>
        /// These constants are the counter names listeners subscribe by; the display names shown in
        /// tools differ for all but the stored-events counter.
        /// </summary>
        public const string COUNTERS_STORED_EVENTS_RATE = "Stored events count";
        public const string COUNTERS_SUCCESSFUL_STORE_EVENTS_RATE = "Successful store events count";
        public const string COUNTERS_CONFLICTED_STORE_EVENTS_RATE = "Conflicted store events count";
        public const string COUNTERS_NO_PERMISSIONS_STORE_EVENTS_RATE = "No permissions to store events count";

        private EventStoreEventsSource()
        {
            _storedEventsCounter = new IncrementingEventCounter(COUNTERS_STORED_EVENTS_RATE, this)
            {
                DisplayName = COUNTERS_STORED_EVENTS_RATE
            };
            _successfulStoreEventsCounter = new IncrementingEventCounter(COUNTERS_SUCCESSFUL_STORE_EVENTS_RATE, this)
            {
                DisplayName = "Successful store events operations count"
            };
            _conflictedStoreEventsCounter = new IncrementingEventCounter(COUNTERS_CONFLICTED_STORE_EVENTS_RATE, this)
            {
                DisplayName = "Conflicted store events operations count"
            };
            _noPermissionsStoreEventsCounter = new IncrementingEventCounter(COUNTERS_NO_PERMISSIONS_STORE_EVENTS_RATE, this)
            {
                DisplayName = "No permissions to store events operations count"
            };
        }

        /// <summary>
        /// Adds the number of events stored, not one per call, so the reported rate counts events
        /// rather than store operations.
        /// </summary>
        public void UpdateStoredEventsCount(int eventsCount)
        {
            _storedEventsCounter.Increment(eventsCount);
        }

        /// <summary>
        /// Adds one per completed store operation; the next two methods count conflicts and
        /// permission failures the same way.
        /// </summary>
        public void IncrementSuccessfulStoreEventsCount()
        {
            _successfulStoreEventsCounter.Increment();
        }

        public void IncrementConflictedStoreEventsCounter()
        {
            _conflictedStoreEventsCounter.Increment();
        }

        public void IncrementNoPermissionsStoreEventsCounter()
        {
            _noPermissionsStoreEventsCounter.Increment();
        }
    }
}
