/*
 * Event sources that time blocks of code and publish the elapsed seconds. MeasureExecutionTime and
 * Observe return a disposable that starts a stopwatch when created and reports on Dispose, so
 * wrapping work in a using block measures it. The base reports every measurement to one calls
 * counter, one averaging EventCounter and one MetricEvent. The keyed subclass increments the same
 * calls counter but writes the time to a counter and a metric kept per key, each created on the
 * key's first report and tagged with the key as metadata.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Tracing;

namespace TaskManager.Common.Performance.EventCounters
{
    public abstract class ExecutionTimeObserverEventsSource : EventSource
    {
        public const string COUNTERS_CALLS_COUNT = "Calls count";
        public const string COUNTERS_AVG_TIME_SPENT = "Average execution time";
        protected double _callsCount;
        /// <summary>
        /// Protected so that keyed reports in the subclass increment the same calls counter as
        /// unkeyed ones.
        /// </summary>
        protected readonly IncrementingEventCounter _guardCallsCount;
        /// <summary>
        /// EventCounter publishes statistics such as the mean, min and max of the values written in
        /// each interval, here execution times in seconds.
        /// </summary>
        private readonly EventCounter _timeSpentCounter;

        public const string METRICS_EXECUTION_TIME = "Execution time";
        private readonly MetricEvent _timeSpentMetric;
        private static readonly Dictionary<string, string> EmptyMetadata = new Dictionary<string, string>();

        protected ExecutionTimeObserverEventsSource()
        {
            _guardCallsCount = new IncrementingEventCounter(COUNTERS_CALLS_COUNT, this);

            _timeSpentCounter = new EventCounter(COUNTERS_AVG_TIME_SPENT, this);
            _timeSpentMetric = new MetricEvent(METRICS_EXECUTION_TIME, this);

            _callsCount = 0;
        }

        public IDisposable MeasureExecutionTime()
        {
            return new ExecutionTimeObserver(this);
        }

        private class ExecutionTimeObserver : IDisposable
        {
            private readonly ExecutionTimeObserverEventsSource _source;
            private readonly Stopwatch _stopWatch;

            public ExecutionTimeObserver(ExecutionTimeObserverEventsSource source)
            {
                _source = source;
                _stopWatch = new Stopwatch();
                _stopWatch.Start();
            }

            /// <summary>
            /// Disposing a second time reports the same elapsed time again, since Elapsed does not
            /// change after Stop.
            /// </summary>
            public void Dispose()
            {
                _stopWatch.Stop();
                _source.ReportExecutionTime(_stopWatch.Elapsed.TotalSeconds);
            }
        }

        protected void ReportExecutionTime(in double executionTimeInSeconds)
        {
            _guardCallsCount.Increment();
            _timeSpentCounter.WriteMetric(executionTimeInSeconds);
            _timeSpentMetric.Write(executionTimeInSeconds);
        }
    }

    public abstract class ExecutionTimeObserverEventsSource<TKey> : ExecutionTimeObserverEventsSource
    {
        private readonly System.Collections.Concurrent.ConcurrentDictionary<TKey, EventCounter>
            _avgExecutionTimeCounters = new System.Collections.Concurrent.ConcurrentDictionary<TKey, EventCounter>();
        private readonly System.Collections.Concurrent.ConcurrentDictionary<TKey, MetricEvent>
            _executionTimeMetrics = new System.Collections.Concurrent.ConcurrentDictionary<TKey, MetricEvent>();

        public IDisposable Observe(string keyName, TKey key)
        {
            return new ExecutionTimeObserver(keyName, key, this);
        }

        private class ExecutionTimeObserver : IDisposable
        {
            private readonly string _keyName;
            private readonly TKey _key;
            private readonly ExecutionTimeObserverEventsSource<TKey> _source;
            private readonly Stopwatch _stopWatch;

            public ExecutionTimeObserver(string keyName, TKey key, ExecutionTimeObserverEventsSource<TKey> source)
            {
                _keyName = keyName;
                _key = key;
                _source = source;
                _stopWatch = new Stopwatch();
                _stopWatch.Start();
            }

            public void Dispose()
            {
                _stopWatch.Stop();
                _source.ReportExecutionTime(_keyName, _key, _stopWatch.Elapsed.TotalSeconds);
            }
        }

        private void ReportExecutionTime(string keyName, TKey key, double executionTimeInSeconds)
        {
            _guardCallsCount.Increment();

            // Checking TryGetValue first skips creating the GetOrAdd factory delegate once the key
            // already has a counter.
            if (!_avgExecutionTimeCounters.TryGetValue(key, out EventCounter counter))
            {
                counter = _avgExecutionTimeCounters.GetOrAdd(key, (k) =>
                {
                    var c = new EventCounter(COUNTERS_AVG_TIME_SPENT, this);
                    // keyName is used only when the key's counter is first created, so a later
                    // report with another keyName for the same key keeps the first metadata.
                    c.AddMetadata(keyName, k.ToString());
                    return c;
                });
            }
            counter?.WriteMetric(executionTimeInSeconds);

            // Same pattern as the counter above, applied to the per-key MetricEvent.
            if (!_executionTimeMetrics.TryGetValue(key, out MetricEvent metric))
            {
                metric = _executionTimeMetrics.GetOrAdd(key, (k) =>
                {
                    var m = new MetricEvent(METRICS_EXECUTION_TIME, this);
                    m.AddMetadata(keyName, k.ToString());
                    return m;
                });
            }
            metric?.Write(executionTimeInSeconds);
        }
    }
}
