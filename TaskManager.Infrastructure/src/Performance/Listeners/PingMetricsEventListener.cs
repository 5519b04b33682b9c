/*
 * Base listener that enables a fixed set of event sources on StartListening, remembers their
 * names, and routes their events to two hooks: MetricEvent payloads become metrics for
 * OnMetricWritten, and EventCounters payloads become counter data for OnCounterWritten. Subclasses
 * supply the sources and override the hooks they need, and the nested reporter writes metric
 * values to a Prometheus histogram, filling labels from metadata.
 */
using System.Collections.Generic;
using System.Diagnostics.Tracing;
using Prometheus;
using TaskManager.Common.Metrics;
using TaskManager.Common.Performance.EventCounters;

namespace TaskManager.Infrastructure.Performance.Listeners;

public abstract class PingMetricsEventListener : EventListener, IPingMetricsEventListener
{
    protected readonly HashSet<string> MonitoredSourcesNames = new HashSet<string>();

    protected abstract IEnumerable<EventSource> EventSources { get; }

    public void StartListening()
    {
        foreach (var eventSource in EventSources)
        {
            EnableEvents(eventSource, EventLevel.LogAlways, EventKeywords.All, EventCountersArgs.Instance);
            // Names are recorded only here, and StopListening leaves them in the set, so events
            // from every source ever started still pass the filter in OnEventWritten.
            MonitoredSourcesNames.Add(eventSource.Name);
        }
    }

    public void StopListening()
    {
        foreach (var eventSource in EventSources)
        {
            DisableEvents(eventSource);
        }
    }

    /// <summary>
    /// Left empty, so sources are enabled only through StartListening and not as they are created.
    /// </summary>
    protected override void OnEventSourceCreated(EventSource eventSource)
    {
    }

    protected override void OnEventWritten(EventWrittenEventArgs eventData)
    {
        if (!MonitoredSourcesNames.Contains(eventData.EventSource.Name))
            return;

        if (eventData.EventName == "MetricEvent")
        {
            var metric = MetricEvent.GetMetric(eventData);
            OnMetricWritten(eventData.EventSource.Name, metric);
            return;
        }

        if (eventData.EventName == "EventCounters")
        {
            var counterData = eventData.ToEventCounterData();
            OnCounterWritten(eventData.EventSource.Name, counterData);
        }
    }

    protected virtual void OnMetricWritten(string sourceName, IMetric<double> metric)
    {
    }

    protected virtual void OnCounterWritten(string sourceName, EventCounterData counterData)
    {
    }

    protected class HistogramPrometheusMetricReporter : IMetricReporter
    {
        private readonly Histogram _metric;

        public HistogramPrometheusMetricReporter(Histogram metric)
        {
            _metric = metric;
        }

        public void Update(in double value)
        {
            Update(in value, null);
        }

        /// <summary>
        /// Builds one value per histogram label, using metadata when present and an empty string
        /// otherwise. With labels route and status and metadata holding only route=/x, it observes
        /// on the child for (/x, ""); if no label matches, or the histogram has no labels, it
        /// observes the unlabeled histogram.
        /// </summary>
        public void Update(in double value, IReadOnlyDictionary<string, string>? metadata)
        {
            List<string> metricLabelValues = new();
            bool hasAnyLabel = false;
            foreach (var labelName in _metric?.LabelNames!)
            {
                // Labels are optional, assign default "" if not found    
                if (metadata != null && metadata.TryGetValue(labelName, out var labelValue))
                {
                    metricLabelValues.Add(labelValue);
                    hasAnyLabel = true;
                }
                else
                {
                    metricLabelValues.Add("");
                }
            }

            if (hasAnyLabel)
                _metric.WithLabels(metricLabelValues.ToArray()).Observe(value);
            else
                _metric.Observe(value);
        }
    }
}
