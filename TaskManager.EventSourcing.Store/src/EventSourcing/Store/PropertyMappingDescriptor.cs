/*
 * Describes how one property maps to a column: the base class reads the value by reflection, and
 * the generic subclass can pass that value through a compiled converter before it is stored.
 */
using System.Linq.Expressions;
using System.Reflection;

namespace TaskManager.EventSourcing.Store;

public class PropertyMappingDescriptor
{
	protected readonly MemberExpression MemberExpression;

	internal PropertyMappingDescriptor(MemberExpression memberExpression, string columnName)
		: this(columnName)
	{
		MemberExpression = memberExpression;
		PropertyName = memberExpression.Member.Name;
		PropertyMemberInfo = memberExpression.Member;
		// The selected member must be a property; a field would fail this cast.
		ClrType = ((PropertyInfo)memberExpression.Member).PropertyType;
	}

	protected PropertyMappingDescriptor(string columnName)
	{
		ColumnName = columnName;
	}

	public string ColumnName { get; private set; }

	public string PropertyName { get; private set; }

	public MemberInfo PropertyMemberInfo { get; }

	public Type ClrType { get; }

	public PropertyMappingDescriptor HasColumnName(string columnName)
	{
		ColumnName = columnName;

		return this;
	}

	public virtual object? GetPropertyValue(
		PropertyInfo property,
		object data
	)
	{
		return property.GetValue(data);
	}
}

public class PropertyMappingDescriptor<TSourceValue> : PropertyMappingDescriptor
{
	private Func<TSourceValue, object>? SourceValueExtractor { get; set; }

	internal PropertyMappingDescriptor(MemberExpression memberExpression, string columnName,
		Expression<Func<TSourceValue, object>>? value)
		: base(memberExpression, columnName)
	{
		if (value is not null)
		{
			SourceValueExtractor = value.Compile();
		}
	}

	public PropertyMappingDescriptor<TSourceValue> UseValue(
		Expression<Func<TSourceValue, object>> expression
	)
	{
		// Returns a new descriptor with the same member and column name, and leaves this one
		// without the converter.
		return new PropertyMappingDescriptor<TSourceValue>(MemberExpression, ColumnName, expression);
	}

	public override object GetPropertyValue(
		PropertyInfo property,
		object? data
	)
	{
		var value = base.GetPropertyValue(property, data);

		if (SourceValueExtractor is not null)
		{
			// With a converter set, a value of type TSourceValue is converted. A null from a
			// Nullable<> property is first replaced by a default TSourceValue, so an int? that is
			// null becomes converter(0). Any other value, including null from a reference-type
			// property, is returned as read.
			var isNullable = Nullable.GetUnderlyingType(property.PropertyType) != null;
			var isNull = value == null;

			if (value is TSourceValue sourceValue)
			{
				value = SourceValueExtractor(sourceValue);
			}
			else if (isNullable && isNull)
			{
				var instance = Activator.CreateInstance<TSourceValue>();
				value = SourceValueExtractor(instance);
			}
		}

		return value;
	}

}
