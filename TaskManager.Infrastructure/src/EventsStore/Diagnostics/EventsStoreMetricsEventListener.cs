/*
 * Listens only to the events-store EventSource and adds each "Stored events count" increment to a
 * static Prometheus counter. The exported counter therefore accumulates the number of stored
 * events reported by that source.
 */
using System.Diagnostics.Tracing;
using Prometheus;
using TaskManager.Common.Performance.EventCounters;
using TaskManager.EventSourcing;
using TaskManager.Infrastructure.Performance.Listeners;

namespace TaskManager.Infrastructure.EventsStore.Diagnostics;

public abstract class EventsStoreMetricsEventListener : PingMetricsEventListener
{
    private static readonly Counter StoredEventsCount = Prometheus.Metrics.CreateCounter(
        "ping_events_store_stored_events_count", "Count of events stored in events store.");

    private static readonly IEnumerable<EventSource> MonitoredSources =
        new[] { EventStoreEventsSource.Instance };

    protected override IEnumerable<EventSource> EventSources
    {
        get { return MonitoredSources; }
    }

    protected override void OnCounterWritten(string sourceName, EventCounterData counterData)
    {
        // Both the source name and the counter name must match exactly; other counters from this
        // source are ignored.
        if (sourceName == "ping-events-store" && counterData.Name == "Stored events count")
        {
            StoredEventsCount.Inc(counterData.Increment);
        }
    }
}
