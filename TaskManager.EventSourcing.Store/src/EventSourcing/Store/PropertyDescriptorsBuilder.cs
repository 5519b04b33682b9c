/*
 * Helper for declaring column mappings of TSource: Property turns a lambda that selects a property
 * into a descriptor with no column name or value converter, and Constant wraps a fixed value.
 */
using System.Linq.Expressions;

namespace TaskManager.EventSourcing.Store;

public class PropertyDescriptorsBuilder<TSource>
{
	public PropertyMappingDescriptor<TProperty> Property<TProperty>(
		Expression<Func<TSource, TProperty>> expression
	)
	{
		return new PropertyMappingDescriptor<TProperty>(GetMemberInfo(expression), null, null);
	}

	public MapConstantValueMappingDescriptor<TValue> Constant<TValue>(TValue value)
	{
		return new MapConstantValueMappingDescriptor<TValue>(null, value);
	}

	/// <summary>
	/// Accepts only a lambda whose body is a member access or a conversion of one, such as x =&gt;
	/// (object)x.Id; anything else throws.
	/// </summary>
	static MemberExpression GetMemberInfo(Expression method)
	{
		if (method is not LambdaExpression lambda)
		{
			throw new ArgumentNullException(nameof(method));
		}

		MemberExpression? memberExpr = null;

		if (lambda.Body.NodeType == ExpressionType.Convert)
		{
			memberExpr = ((UnaryExpression)lambda.Body).Operand as MemberExpression;
		}
		else if (lambda.Body.NodeType == ExpressionType.MemberAccess)
		{
			memberExpr = lambda.Body as MemberExpression;
		}

		if (memberExpr == null)
		{
			throw new ArgumentException(nameof(method));
		}

		return memberExpr;
	}
}
