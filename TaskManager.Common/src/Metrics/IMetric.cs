namespace TaskManager.Common.Metrics;

/// <summary>
/// Covariant in the value type. MetaData holds string pairs.
/// </summary>
public interface IMetric<out T>
{
	string Name { get; }
	T Value { get; }
	IReadOnlyDictionary<string, string> MetaData { get; }
}
