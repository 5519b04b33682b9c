/*
 * Builds a two-way map between discriminator strings and child types: Map adds each pair to both
 * dictionaries and returns the builder for chaining, and the two properties expose read-only views
 * over them.
 */
using System.Collections.ObjectModel;

namespace TaskManager.EventSourcing.Store;

public class DerivedTypesDiscriminatorMapBuilder
{
	readonly Dictionary<string, Type> _discriminatorValuesMap;
	readonly Dictionary<Type, string> _discriminatorsMap;

	public DerivedTypesDiscriminatorMapBuilder()
	{
		_discriminatorValuesMap = new Dictionary<string, Type>();
		_discriminatorsMap = new Dictionary<Type, string>();
	}

	public IReadOnlyDictionary<string, Type> DerivedTypesMap =>
		new ReadOnlyDictionary<string, Type>(_discriminatorValuesMap);

	public IReadOnlyDictionary<Type, string> DiscriminatorsMap =>
		new ReadOnlyDictionary<Type, string>(_discriminatorsMap);

	public DerivedTypesDiscriminatorMapBuilder Map<TChild>(string value)
	{
		// A repeated value is rejected before either dictionary changes, so one string never names
		// two types.
		if (_discriminatorValuesMap.ContainsKey(value))
		{
			throw new InvalidOperationException($"Discriminator value {value} already used");
		}

		_discriminatorValuesMap.Add(value, typeof(TChild));
		_discriminatorsMap.Add(typeof(TChild), value);

		return this;
	}
}
