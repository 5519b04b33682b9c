namespace TaskManager.Common.Metrics;

/// <summary>
/// Records observed values of one metric, optionally labelled by the metric's metadata.
/// </summary>
public interface IMetricReporter
{
	void Update(in double value);

	void Update(in double value, IReadOnlyDictionary<string, string>? metadata);
}
