/*
 * A named value with string metadata. Name and value are fixed, and only MetaData can be replaced
 * after construction.
 */
namespace TaskManager.Common.Metrics;

public class Metric<T> : IMetric<T>
{
	public Metric(string name, T value) : this(name, value, EmptyMetaData)
	{
	}

	public Metric(string name, T value, IReadOnlyDictionary<string, string> metaData)
	{
		Name = name;
		Value = value;
		MetaData = metaData;
	}

	public string Name { get; }
	public IReadOnlyDictionary<string, string> MetaData { get; set; }
	public T Value { get; }

	/// <summary>
	/// When no metadata is given, metrics get this shared empty dictionary.
	/// </summary>
	private static readonly IReadOnlyDictionary<string, string> EmptyMetaData = new Dictionary<string, string>();
}
