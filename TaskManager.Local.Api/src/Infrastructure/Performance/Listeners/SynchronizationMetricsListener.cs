/*
 * Turns synchronization timing metrics into Prometheus histograms. The base listener watches the
 * event sources listed here and reports each metric along with its source name. OnMetricWritten
 * routes each metric by source name, and each handler records only metrics named "Execution time".
 * Overall synchronization time goes to one histogram. Time for each phase goes to a second
 * histogram, after the metric's metadata is merged with a fixed phase label. Every metric,
 * recorded or not, is then passed to the base implementation.
 */
using Prometheus;
using System.Collections.Generic;
using System.Diagnostics.Tracing;
using System.Linq;
using TaskManager.Common.Metrics;
using TaskManager.Infrastructure.Synchronization;
using TaskManager.Infrastructure.Synchronization.Phases.DeleteUnobtainableStreams;
using TaskManager.Infrastructure.Synchronization.Phases.FetchRemoteChanges;
using TaskManager.Infrastructure.Synchronization.Phases.MergeRemoteChanges;
using TaskManager.Infrastructure.Synchronization.Phases.PushChanges;
using static Prometheus.Metrics;
using MetaData = System.Collections.Generic.IReadOnlyDictionary<string, string>;

namespace TaskManager.Local.Api.Infrastructure.Performance.Listeners
{
    public class SynchronizationMetricsListener : TaskManager.Infrastructure.Performance.Listeners.PingMetricsEventListener
    {
        /// <summary>
        /// Static, so the histogram is registered once per process. ExponentialBuckets(0.001, 2,
        /// 12) gives 12 upper bounds, 0.001, 0.002, 0.004 and so on up to 2.048, each double the
        /// one before. Larger values land only in the implicit +Inf bucket.
        /// </summary>
        private static readonly Histogram StateSynchronizationTimeSpent = CreateHistogram(
            "ping_state_synchronization",
            "Histogram of time spent on user state synchronization.",
            new HistogramConfiguration
            {
                Buckets = Histogram.ExponentialBuckets(0.001, 2, 12),
                LabelNames = new[] { "userId" }
            });

        /// <summary>
        /// All phases share this one metric; the phase label added by Merge, alongside userId,
        /// tells them apart.
        /// </summary>
        private static readonly Histogram SynchronizationPhaseTimeSpent = CreateHistogram(
            "ping_state_synchronization_phases",
            "Histogram of time spent on synchronization phases.",
            new HistogramConfiguration
            {
                Buckets = Histogram.ExponentialBuckets(0.001, 2, 12),
                LabelNames = new[] { "userId", "phase" }
            });

        /// <summary>
        /// A metric is recorded only when its source name equals one of the case labels in
        /// OnMetricWritten.
        /// </summary>
        private static readonly IEnumerable<EventSource> MonitoredSources = new EventSource[]
        {
            StateSynchronizationEventsSource.Instance,
            DirectFetchRemoteChangesEventsSource.Instance,
            TaskManager.Local.Api.Infrastructure.Synchronization.FetchCachedRemoteChangesEventsSource.Instance,
            MergeRemoteChangesEventsSource.Instance,
            PushLocalChangesEventsSource.Instance,
            DeleteUnobtainableStreamsEventsSource.Instance
        };

        private readonly HistogramPrometheusMetricReporter _stateSynchronizationTimeSpentReporter;
        private readonly HistogramPrometheusMetricReporter _synchronizationPhaseTimeSpentReporter;

        protected override IEnumerable<EventSource> EventSources => MonitoredSources;

        public SynchronizationMetricsListener()
        {
            _stateSynchronizationTimeSpentReporter = new HistogramPrometheusMetricReporter(StateSynchronizationTimeSpent);
            _synchronizationPhaseTimeSpentReporter = new HistogramPrometheusMetricReporter(SynchronizationPhaseTimeSpent);
        }

        protected override void OnMetricWritten(string sourceName, IMetric<double> metric)
        {
            // Source names not listed here record nothing, and the base call below still runs for
            // them.
            switch (sourceName)
            {
                case "ping-synchronization":
                    HandleSynchronizationMetrics(metric);

                    break;
                case "ping-synchronization-direct-fetch":
                    HandleDirectFetchMetrics(metric);

                    break;
                case "ping-synchronization-fetch-cached-changes":
                    HandleFetchCachedMetrics(metric);

                    break;
                case "ping-synchronization-merge":
                    HandleMergeRemoteMetrics(metric);

                    break;
                case "ping-synchronization-push":
                    HandlePushLocalChangesMetrics(metric);

                    break;
                case "ping-synchronization-delete":
                    HandleDeleteUnobtainableStreamsMetrics(metric);

                    break;
            }

            // Runs after the switch for every metric, so base handling also happens for metrics
            // that were recorded here.
            base.OnMetricWritten(sourceName, metric);
        }

        private void HandleSynchronizationMetrics(IMetric<double> metric)
        {
            switch (metric.Name)
            {
                case "Execution time":
                    var executionTime = metric.Value;
                    // Update takes its value by ref, and a property cannot be passed by ref, so
                    // the value is first copied into a local.
                    _stateSynchronizationTimeSpentReporter.Update(ref executionTime, metric.MetaData);

                    break;
            }
        }

        /// <summary>
        /// This phase handler and the ones after it differ only in the label dictionary they merge
        /// into the metadata.
        /// </summary>
        private void HandleDirectFetchMetrics(IMetric<double> metric)
        {
            switch (metric.Name)
            {
                case "Execution time":
                    var executionTime = metric.Value;
                    // For example, metadata {userId: u1} is recorded as {userId: u1, phase:
                    // direct-fetch}.
                    _synchronizationPhaseTimeSpentReporter.Update(ref executionTime, Merge(metric.MetaData, DirectFetchLabel));

                    break;
            }
        }

        private void HandleFetchCachedMetrics(IMetric<double> metric)
        {
            switch (metric.Name)
            {
                case "Execution time":
                    var executionTime = metric.Value;
                    // The label value is fetch-caches, which differs from the source name
                    // ping-synchronization-fetch-cached-changes.
                    _synchronizationPhaseTimeSpentReporter.Update(ref executionTime, Merge(metric.MetaData, FetchCachedLabel));

                    break;
            }
        }

        private void HandleMergeRemoteMetrics(IMetric<double> metric)
        {
            switch (metric.Name)
            {
                case "Execution time":
                    var executionTime = metric.Value;
                    _synchronizationPhaseTimeSpentReporter.Update(ref executionTime, Merge(metric.MetaData, MergeLabel));

                    break;
            }
        }

        private void HandlePushLocalChangesMetrics(IMetric<double> metric)
        {
            switch (metric.Name)
            {
                case "Execution time":
                    var executionTime = metric.Value;
                    _synchronizationPhaseTimeSpentReporter.Update(ref executionTime, Merge(metric.MetaData, PushLabel));

                    break;
            }
        }

        private void HandleDeleteUnobtainableStreamsMetrics(IMetric<double> metric)
        {
            switch (metric.Name)
            {
                case "Execution time":
                    var executionTime = metric.Value;
                    _synchronizationPhaseTimeSpentReporter.Update(ref executionTime, Merge(metric.MetaData, DeleteLabel));

                    break;
            }
        }

        /// <summary>
        /// Each label set is a single pair keyed phase, shared by every call of its handler.
        /// </summary>
        private static readonly IDictionary<string, string> DirectFetchLabel = new Dictionary<string, string> { { "phase", "direct-fetch"}};
        private static readonly IDictionary<string, string> FetchCachedLabel = new Dictionary<string, string> { { "phase", "fetch-caches"}};
        private static readonly IDictionary<string, string> MergeLabel = new Dictionary<string, string> { { "phase", "merge"}};
        private static readonly IDictionary<string, string> PushLabel = new Dictionary<string, string> { { "phase", "push"}};
        private static readonly IDictionary<string, string> DeleteLabel = new Dictionary<string, string> { { "phase", "delete"}};


        /// <summary>
        /// Union compares whole key-value pairs, so an identical phase pair already in first is
        /// kept once. If first already holds a phase key with a different value, two pairs result
        /// and ToDictionary throws. A new dictionary is returned, and neither input is changed.
        /// </summary>
        private static MetaData Merge(MetaData first, IDictionary<string, string> second)
        {
            return first.Union(second).ToDictionary(x => x.Key, x => x.Value);
        }
    }
}
