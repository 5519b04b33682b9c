/*
 * Listener that turns metric events from the exception-handler event source into observations on a
 * Prometheus histogram of time spent on error handling; the base class enables the source and
 * hands each metric event here.
 */
using global::System.Collections.Generic;
using global::System.Diagnostics.Tracing;
using Prometheus;
using TaskManager.Common.Metrics;
using TaskManager.Infrastructure.Mvc.ErrorHandling;

namespace TaskManager.Infrastructure.Performance.Listeners;

public class ErrorHandlingMetricsEventListener : PingMetricsEventListener
{
    private readonly HistogramPrometheusMetricReporter _errorHandlingTimeSpentReporter;

    /// <summary>
    /// Twelve exponential buckets whose upper bounds double from 0.001 up to 2.048.
    /// </summary>
    private static readonly Histogram ErrorHandlingTimeSpent = Prometheus.Metrics.CreateHistogram(
        "ping_error_handling_execution_time", "Histogram of time spent on error handling.", new HistogramConfiguration
        {
            Buckets = Histogram.ExponentialBuckets(0.001, 2, 12)
        });

    private static readonly IEnumerable<EventSource> MonitoredSources = new EventSource[] { ExceptionHandlerEventsSource.Instance };

    public ErrorHandlingMetricsEventListener()
    {
        _errorHandlingTimeSpentReporter = new HistogramPrometheusMetricReporter(ErrorHandlingTimeSpent);
    }

    protected override IEnumerable<EventSource> EventSources => MonitoredSources;

    protected override void OnMetricWritten(string sourceName, IMetric<double> metric)
    {
        // Only metrics from the source named ping-exception-handling are recorded; the value is
        // copied to a local so it can be passed by in reference.
        if (sourceName == "ping-exception-handling")
        {
            var value = metric.Value;
            _errorHandlingTimeSpentReporter.Update(in value, metric.MetaData);
        }
    }
}
