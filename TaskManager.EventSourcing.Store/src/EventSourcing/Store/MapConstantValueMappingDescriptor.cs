/*
 * Column mapping that ignores the property and the source object and always yields the value
 * captured at construction.
 */
using System.Reflection;

namespace TaskManager.EventSourcing.Store;

public class MapConstantValueMappingDescriptor<TSourceValue> : PropertyMappingDescriptor, IMapConstantValue
{
	private readonly TSourceValue _value;

	internal MapConstantValueMappingDescriptor(string? columnName, TSourceValue value)
		: base(columnName)
	{
		_value = value;
	}

	public override object? GetPropertyValue(PropertyInfo property, object data)
	{
		return _value;
	}
}
