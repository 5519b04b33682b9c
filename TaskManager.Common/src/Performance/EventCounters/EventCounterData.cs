/*
 * Wraps one counter event whose first payload item is a name-to-value dictionary, and exposes its
 * statistics as typed properties. Each property reads its payload key through its own
 * LazyProperty, so the lookup and cast happen on first access and the result is reused afterwards.
 * A missing key yields the type's default, such as 0. Metadata is parsed from a comma-separated
 * list of key:value pairs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Tracing;
using System.Linq;

namespace TaskManager.Common.Performance.EventCounters
{
    public class EventCounterData
    {
        private readonly IDictionary<string, object> _payload;

        public EventCounterData(EventWrittenEventArgs eventData)
        {
            // Payload[0] must be that dictionary and must contain "Name"; otherwise the cast or
            // the indexer throws here.
            var payload = (IDictionary<string, object>)eventData.Payload[0];

            Name = payload["Name"].ToString();
            _payload = payload;
        }

        public string Name { get; }

        public double Mean => _mean.Value(() => GetPayloadValue<double>("Mean"));

        public double Sum => _sum.Value(() => GetPayloadValue<double>("Sum"));

        public double Increment => _increment.Value(() => GetPayloadValue<double>("Increment"));

        public double StandardDeviation => _standardDeviation.Value(() => GetPayloadValue<double>("StandardDeviation"));

        public int Count => _count.Value(() => GetPayloadValue<int>("Count"));

        public float IntervalSec => _intervalSec.Value(() => GetPayloadValue<float>("IntervalSec"));

        public double Min => _min.Value(() => GetPayloadValue<double>("Min"));

        public double Max => _max.Value(() => GetPayloadValue<double>("Max"));

        public IDictionary<string, string> Metadata => _metadata.Value(() =>
        {
            IDictionary<string, string> result = null;
            if (_payload.TryGetValue("Metadata", out object? metadataStr))
            {
                // A null Metadata value becomes an empty string and so an empty dictionary;
                // "a:1,b:2" gives {a: 1, b: 2}.
                result = ((string)(metadataStr ?? ""))
                    .Split(",", StringSplitOptions.RemoveEmptyEntries)
                    .Select(x => x.Split(":", StringSplitOptions.RemoveEmptyEntries))
                    .ToDictionary(x => x[0], x => x[1]);
            }
            else
            {
                result = new Dictionary<string, string>();
            }
            return result;
        });

        private readonly LazyProperty<double> _mean = new LazyProperty<double>();
        private readonly LazyProperty<double> _sum = new LazyProperty<double>();
        private readonly LazyProperty<double> _increment = new LazyProperty<double>();
        private readonly LazyProperty<double> _standardDeviation = new LazyProperty<double>();
        private readonly LazyProperty<int> _count = new LazyProperty<int>();
        private readonly LazyProperty<float> _intervalSec = new LazyProperty<float>();
        private readonly LazyProperty<double> _min = new LazyProperty<double>();
        private readonly LazyProperty<double> _max = new LazyProperty<double>();
        private readonly LazyProperty<IDictionary<string, string>> _metadata = new LazyProperty<IDictionary<string, string>>();

        /// <summary>
        /// The cast unboxes, so the stored value must be exactly T: a boxed double read as int
        /// throws InvalidCastException.
        /// </summary>
        private T GetPayloadValue<T>(string name)
        {
            if (_payload.TryGetValue(name, out object? value))
            {
                return (T)value!;
            }
            return default(T);
        }

        /// <summary>
        /// Double-checked locking on the instance. The factory runs once even when it returns a
        /// default value, because _initialized, not the result, marks completion. If the factory
        /// throws, the flag stays false and the next read retries.
        /// </summary>
        private class LazyProperty<T>
        {
            private bool _initialized;
            private T _result;

            public T Value(Func<T> factory)
            {
                if (!_initialized)
                {
                    lock (this)
                    {
                        if (!_initialized)
                        {
                            _result = factory();
                            _initialized = true;
                        }
                    }
                }
                return _result;
            }
        }
    }
}
