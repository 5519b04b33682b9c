/*
 * Listener that copies .NET runtime and SqlClient diagnostics into process-wide Prometheus gauges.
 * Matching event sources are collected as the runtime reports them, but their events are enabled
 * only once StartListening runs, and any source reported after that is enabled at once;
 * StopListening disables them all. Incoming events take one of two paths: GCHeapStats_V1 events
 * from the runtime source set the promoted and survived size gauges directly, while EventCounters
 * events are reduced to a display name and a value and matched by name to a gauge. Counters with
 * unknown names, or whose value fails to parse, leave every gauge unchanged.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Tracing;
using System.Linq;
using Microsoft.Extensions.Configuration;
using Prometheus;

namespace TaskManager.Infrastructure.Performance.Listeners;

public class DotnetFrameworkEventListener : global::System.Diagnostics.Tracing.EventListener, IPingMetricsEventListener
{
    /// <summary>
    /// Sources whose names match the three monitored names, in the order they were reported. Field
    /// initializers run before the base EventListener constructor, which can already call
    /// OnEventSourceCreated, so the list exists by then.
    /// </summary>
    private readonly global::System.Collections.Generic.List<EventSource> _monitoredSources = new();
    /// <summary>
    /// Read from metrics:dotnet:enabled and true when the key is missing; the parameterless
    /// constructor leaves it false, so StartListening and StopListening then return without doing
    /// anything.
    /// </summary>
    private readonly bool _enabled;
    /// <summary>
    /// Set while listening, so OnEventSourceCreated enables sources that appear later instead of
    /// only collecting them.
    /// </summary>
    private bool _started;
    /// <summary>
    /// Keyword mask passed when enabling the runtime source, limiting it to events under that
    /// single bit.
    /// </summary>
    private const int GC_KEYWORD = 1;
    
    public DotnetFrameworkEventListener(IConfiguration configuration) : this()
    {
        _enabled = configuration.GetValue("metrics:dotnet:enabled", true)!;
    }

    public DotnetFrameworkEventListener()
    {
    }
    
    #region Counters
    /// <summary>
    /// The gauges are static, so they are created once in the default Prometheus registry and
    /// shared by every instance of this listener.
    /// </summary>
    private static readonly Gauge TimeInGC = Prometheus.Metrics.CreateGauge(
        "dotnet_time_in_gc_since_last_gc_percent",
        "% Time in GC");

    private static readonly Gauge HeapSize = Prometheus.Metrics.CreateGauge(
        "dotnet_gc_heap_size_bytes",
        "Heap size (B)");

    private static readonly Gauge Gen0Size = Prometheus.Metrics.CreateGauge(
        "dotnet_gc_gen_0_size_bytes",
        "Gen 0 Size (B)");

    private static readonly Gauge Gen1Size = Prometheus.Metrics.CreateGauge(
        "dotnet_gc_gen_1_size_bytes",
        "Gen 1 Size (B)");

    private static readonly Gauge Gen2Size = Prometheus.Metrics.CreateGauge(
        "dotnet_gc_gen_2_size_bytes",
        "Gen 2 Size (B)");

    private static readonly Gauge Gen0GCRate = Prometheus.Metrics.CreateGauge(
        "dotnet_gc_gen_0_count_per_sec",
        "Gen 0 GC (Count / Sec)");

    private static readonly Gauge Gen1GCRate = Prometheus.Metrics.CreateGauge(
        "dotnet_gc_gen_1_count_per_sec",
        "Gen 1 GC (Count / Sec)");

    private static readonly Gauge Gen2GCRate = Prometheus.Metrics.CreateGauge(
        "dotnet_gc_gen_2_count_per_sec",
        "Gen 2 GC (Count / Sec)");

    private static readonly Gauge LohSize = Prometheus.Metrics.CreateGauge(
        "dotnet_gc_loh_size_bytes",
        "Large Objects Heap Size (B)");

    private static readonly Gauge Gen0PromotedSize = Prometheus.Metrics.CreateGauge(
        "dotnet_gc_gen_0_promoted_size_bytes",
        "The number of bytes that are promoted from generation 0 to generation 1 (B)");

    private static readonly Gauge Gen1PromotedSize = Prometheus.Metrics.CreateGauge(
        "dotnet_gc_gen_1_promoted_size_bytes",
        "The number of bytes that are promoted from generation 1 to generation 2 (B)");

    private static readonly Gauge Gen2PromotedSize = Prometheus.Metrics.CreateGauge(
        "dotnet_gc_gen_2_promoted_size_bytes",
        "The number of bytes that survived in generation 2 after the last collection. (B)");

    private static readonly Gauge LohSurvivedSize = Prometheus.Metrics.CreateGauge(
        "dotnet_gc_loh_survived_size_bytes",
        "The number of bytes that survived in the large object heap after the last collection. (B)");

    private static readonly Gauge AllocationRate = Prometheus.Metrics.CreateGauge(
        "dotnet_gc_allocation_rate_bytes_per_sec",
        "Allocation rate (Bytes / Sec)");

    private static readonly Gauge MonitorLockContention = Prometheus.Metrics.CreateGauge(
        "dotnet_monitor_lock_contention_count_per_sec",
        "Monitor Lock Contention rate (Count / Sec)");

    private static readonly Gauge ThreadPoolCompletedWork = Prometheus.Metrics.CreateGauge(
        "dotnet_thread_pool_completed_count_per_sec",
        "ThreadPool Completed Work Item rate (Count / Sec)");

    private static readonly Gauge ThreadPoolThreadCount = Prometheus.Metrics.CreateGauge(
        "dotnet_thread_pool_count",
        "ThreadPool Thread Count");

    private static readonly Gauge ThreadPoolQueueLength = Prometheus.Metrics.CreateGauge(
        "dotnet_thread_pool_queue_length",
        "ThreadPool Queue Length");

    private static readonly Gauge ActiveTimersCount = Prometheus.Metrics.CreateGauge(
        "dotnet_thread_pool_active_timers_count",
        "Number of Active Timers");

    private static readonly Gauge ActiveConnectionGotFromPool = Prometheus.Metrics.CreateGauge(
        "mssql_active_connections_got_from_pool_count",
        "Active connections retrieved from the connection pool");

    private static readonly Gauge ReclaimedConnections = Prometheus.Metrics.CreateGauge(
        "mssql_reclaimed_connections",
        "Number of reclaimed connections from GC");

    private static readonly Gauge NumberOfFreeConnections = Prometheus.Metrics.CreateGauge(
        "mssql_free_connections_count",
        "Number of ready connections in the connection pool");

    private static readonly Gauge NumberOfPooledSqlConnections = Prometheus.Metrics.CreateGauge(
        "mssql_pooled_connections_count",
        "Number of connections managed by the connection pool");
    #endregion

    #region Event handlers

    protected override void OnEventSourceCreated(EventSource source)
    {
        // Sources are matched by exact name; any other source is ignored and never enabled.
        if (new[] { "System.Runtime", "Microsoft-Windows-DotNETRuntime", "Microsoft.Data.SqlClient.EventSource" }.Contains(source.Name))
        {
            _monitoredSources.Add(source);
            // Before StartListening the source is only stored, and StartListening enables it later
            // from the list.
            if (_started)
            {
                EnableSourceEvents(source);
            }
        }
    }

    protected override void OnEventWritten(EventWrittenEventArgs eventData)
    {
        // GC heap statistics carry their own payload layout, so they are handled first and end
        // processing here.
        if (HandleGcStatistics(eventData))
            return;

        if (eventData.EventName!.Equals("EventCounters"))
        {
            // Each payload entry describes one counter; entries that are not string-keyed
            // dictionaries are skipped.
            for (var i = 0; i < eventData.Payload!.Count; i++)
            {
                var payload = eventData.Payload[i];
                if (payload is IDictionary<string, object> eventPayload)
                {
                    // Yields the counter's display name and its Mean or Increment as text; names
                    // that no case lists fall through the switch without effect.
                    var (metricName, metricValue) = GetRelevantMetric(eventPayload);
                    switch (metricName)
                    {
                        case "% Time in GC since last GC":
                            UpdateGauge(TimeInGC, metricValue);
                            break;
                        case "GC Heap Size":
                            // Scales the reading by 1,048,576, so a value of 12.5 is stored as
                            // 13,107,200, matching the gauge's bytes unit.
                            UpdateGauge(HeapSize, metricValue, 1_048_576);
                            break;
                        case "Gen 0 Size":
                            UpdateGauge(Gen0Size, metricValue);
                            break;
                        case "Gen 1 Size":
                            UpdateGauge(Gen1Size, metricValue);
                            break;
                        case "Gen 2 Size":
                            UpdateGauge(Gen2Size, metricValue);
                            break;
                        case "Gen 0 GC Count":
                            UpdateGauge(Gen0GCRate, metricValue);
                            break;
                        case "Gen 1 GC Count":
                            UpdateGauge(Gen1GCRate, metricValue);
                            break;
                        case "Gen 2 GC Count":
                            UpdateGauge(Gen2GCRate, metricValue);
                            break;
                        case "LOH Size":
                            UpdateGauge(LohSize, metricValue);
                            break;
                        case "Bytes Promoted From Gen 0":
                            UpdateGauge(Gen0PromotedSize, metricValue);
                            break;
                        case "Allocation Rate":
                            UpdateGauge(AllocationRate, metricValue);
                            break;
                        case "Monitor Lock Contention Count":
                            UpdateGauge(MonitorLockContention, metricValue);
                            break;
                        case "ThreadPool Completed Work Item Count":
                            UpdateGauge(ThreadPoolCompletedWork, metricValue);
                            break;
                        case "ThreadPool Thread Count":
                            UpdateGauge(ThreadPoolThreadCount, metricValue);
                            break;
                        case "ThreadPool Queue Length":
                            UpdateGauge(ThreadPoolQueueLength, metricValue);
                            break;
                        case "Number of Active Timers":
                            UpdateGauge(ActiveTimersCount, metricValue);
                            break;
                        case "Number of connections managed by the connection pool":
                            UpdateGauge(NumberOfPooledSqlConnections, metricValue);
                            break;
                        case "Active connections retrieved from the connection pool":
                            UpdateGauge(ActiveConnectionGotFromPool, metricValue);
                            break;
                        case "Number of reclaimed connections from GC":
                            UpdateGauge(ReclaimedConnections, metricValue);
                            break;
                        case "Number of ready connections in the connection pool":
                            UpdateGauge(NumberOfFreeConnections, metricValue);
                            break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns true for every GCHeapStats_V1 event from the runtime source, even when none of its
    /// payload names match, so such events never reach the counter path.
    /// </summary>
    private static bool HandleGcStatistics(EventWrittenEventArgs eventData)
    {
        if (eventData.EventSource.Name == "Microsoft-Windows-DotNETRuntime" && eventData.EventName == "GCHeapStats_V1")
        {
            for (var i = 0; i < eventData.PayloadNames!.Count; i++)
            {
                Gauge? gauge = null;
                // Payload names and values share indexes; names other than the four
                // TotalPromotedSize fields leave gauge null and are skipped.
                switch (eventData.PayloadNames[i])
                {
                    case "TotalPromotedSize0":
                        gauge = Gen0PromotedSize;
                        break;
                    case "TotalPromotedSize1":
                        gauge = Gen1PromotedSize;
                        break;
                    case "TotalPromotedSize2":
                        gauge = Gen2PromotedSize;
                        break;
                    case "TotalPromotedSize3":
                        gauge = LohSurvivedSize;
                        break;
                }

                // Each matched value is unboxed as ulong and stored as a byte count.
                gauge?.Set((ulong)eventData.Payload![i]!);
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Scans every key: DisplayName gives the name, and Mean or Increment gives the value, with a
    /// later key overwriting an earlier one. A missing key leaves its part empty; an empty name
    /// matches no case, and an empty value fails parsing in UpdateGauge, so the gauge stays
    /// unchanged.
    /// </summary>
    private (string MetricName, string MetricValue) GetRelevantMetric(global::System.Collections.Generic.IDictionary<string, object> eventPayload)
    {
        var counterName = "";
        var counterValue = "";
        foreach (var pair in eventPayload)
        {
            var key = pair.Key;
            // Every value is turned into text here and parsed back to a double in UpdateGauge.
            var value = pair.Value.ToString()!;

            if (key.Equals("DisplayName"))
            {
                counterName = value;
            }
            else if (key.Equals("Mean") || key.Equals("Increment"))
            {
                counterValue = value;
            }
        }

        return (counterName, counterValue);
    }

    private static void UpdateGauge(Gauge gauge, string serializedValue, double multiplier = 1d)
    {
        // Text that does not parse as a double is dropped, so the gauge keeps its previous value.
        if (double.TryParse(serializedValue, out var value))
        {
            gauge.Set(value * multiplier);
        }
    }

    private static void UpdateSummary(Summary summary, string serializedValue)
    {
        if (double.TryParse(serializedValue, out var value))
        {
            summary.Observe(value);
        }
    }
    #endregion

    #region IPingMetricsEventListener

    public void StartListening()
    {
        if (!_enabled)
            return;

        // Set before enabling, so a source reported while the loop runs is enabled by
        // OnEventSourceCreated rather than missed.
        _started = true;
        // Iterates over a copy because OnEventSourceCreated may add to the list while this loop
        // runs.
        foreach (var eventSource in _monitoredSources.ToList())
        {
            EnableSourceEvents(eventSource);
        }
    }

    /// <summary>
    /// Chooses settings per source: SqlClient counters every second at Informational level,
    /// System.Runtime counters every five seconds through EventCountersArgs, and the runtime source
    /// at Informational level with only the GC keyword; any other name enables nothing.
    /// </summary>
    private void EnableSourceEvents(EventSource source)
    {
        var dotnetSources = new[] { "System.Runtime" };
        if (source.Name == "Microsoft.Data.SqlClient.EventSource")
        {
            EnableEvents(source,
                EventLevel.Informational,
                EventKeywords.All,
                new global::System.Collections.Generic.Dictionary<string, string>(){{"EventCounterIntervalSec", "1"}}
            );
        }
        else if (dotnetSources.Contains(source.Name))
        {
            EnableEvents(source, EventLevel.LogAlways, EventKeywords.All, EventCountersArgs.Instance);
        }
        else if (source.Name == "Microsoft-Windows-DotNETRuntime")
        {
            // No EventCounterIntervalSec argument is given here, so this source sends its regular
            // events, whose GCHeapStats_V1 events HandleGcStatistics reads.
            EnableEvents(source, EventLevel.Informational, (EventKeywords)GC_KEYWORD);
        }
    }

    public void StopListening()
    {
        if (!_enabled)
            return;

        foreach (var eventSource in _monitoredSources)
        {
            DisableEvents(eventSource);
        }

        // Cleared after disabling, so sources reported from now on are only collected until the
        // next StartListening.
        _started = false;
    }

    #endregion
}
