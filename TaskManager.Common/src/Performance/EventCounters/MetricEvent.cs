/*
 * Publishes a named numeric value as an EventSource event and rebuilds it on the listener side.
 * AddMetadata stores pairs in a dictionary and, under a lock, re-serializes them to a
 * "key=value;key=value" string. Each Write sends the latest string together with the name and the
 * value at Verbose level. GetMetric reads payload items 0, 1 and 2 as name, value and metadata, so
 * it expects the property order of MetricData.
 */
using Cysharp.Text;
using System.Diagnostics.Tracing;
using TaskManager.Common.Metrics;

namespace TaskManager.Common.Performance.EventCounters;
public class MetricEvent
{
    public const string EventName = "MetricEvent";

    private readonly string _name;
    private readonly EventSource _source;
    private readonly EventSourceOptions _options;
    private readonly Dictionary<string, string> _metadata;
    /// <summary>
    /// This string is rebuilt as a whole on each AddMetadata. Write reads it without the lock and
    /// gets either the previous string or the new one.
    /// </summary>
    private string _serializedMetadata;

    private readonly object _syncRoot = new object();

    public MetricEvent(string name, EventSource source)
    {
        _name = name;
        _source = source;
        _options = new EventSourceOptions { Level = EventLevel.Verbose };
        _metadata = new Dictionary<string, string>();
        _serializedMetadata = string.Empty;
    }

    public void Write(double value)
        => _source.Write(EventName,
            _options,
            new MetricData
            {
                Name = _name,
                Value = value,
                Metadata = _serializedMetadata
            });

	public static IMetric<double> GetMetric(EventWrittenEventArgs eventData)
	{
		var name = (string)eventData.Payload![0];
		var value = (double)eventData.Payload[1];
		var metadataString = (string)eventData.Payload[2];

		var metadata = new Dictionary<string, string>();

		if (!string.IsNullOrEmpty(metadataString))
		{
			// Parsing reverses SerializeMetadata by splitting on ';' and then on '='. A pair that
			// does not give exactly two non-empty parts, such as "a=" or "a=b=c", is skipped.
			var pairs = metadataString.Split(";", StringSplitOptions.RemoveEmptyEntries);

			foreach (var pair in pairs)
			{
				var parts = pair.Split("=", StringSplitOptions.RemoveEmptyEntries);

				if (parts.Length == 2)
				{
					// A key repeated in the string makes Dictionary.Add throw ArgumentException.
					metadata.Add(parts[0], parts[1]);
				}
			}
		}

		return new Metric<double>(name, value, metadata);
	}

	public void AddMetadata(string name, string value)
    {
        lock (_syncRoot)
        {
            // Adding a name twice throws here, before the serialized string is rebuilt, so that
            // string stays as it was.
            _metadata.Add(name, value);
            _serializedMetadata = SerializeMetadata(_metadata);
        }
    }

    private static string SerializeMetadata(IEnumerable<KeyValuePair<string, string>> metadata)
    {
        using var metadataBuilder = ZString.CreateStringBuilder();
        int i = 1, count = metadata.Count();

        foreach (var info in metadata)
        {
            metadataBuilder.Append(info.Key);
            metadataBuilder.Append("=");
            metadataBuilder.Append(info.Value);
            // Separators go only between pairs. With two entries, i is 1 and then 2 against a
            // count of 2, so one ';' is appended, giving "a=1;b=2".
            if (i++ < count)
            {
                metadataBuilder.Append(";");
            }
        }

        return metadataBuilder.ToString();
    }

    [EventData]
    private class MetricData
    {
        public string? Name { get; set; }
        public double Value { get; set; }
        public string? Metadata { get; set; }
    }
}
