/*
 * Recognizes counter events by an event name of exactly "EventCounters" and wraps only those in
 * EventCounterData; ToEventCounterData returns null for every other event.
 */
using System.Diagnostics.Tracing;

namespace TaskManager.Common.Performance.EventCounters
{
    public static class EventWrittenEventArgsExtensions
    {
        public static bool IsEventCounter(this EventWrittenEventArgs eventData)
        {
            return eventData.EventName == "EventCounters";
        }

        public static EventCounterData? ToEventCounterData(this EventWrittenEventArgs eventData)
        {
            if (IsEventCounter(eventData) == false)
            {
                return null;
            }

            return new EventCounterData(eventData);
        }
    }
}
