/*
 * Describes how the stream of aggregate type T is stored: subclasses call the protected
 * configuration methods for name, tables, read hints, scope and derived types, and the public
 * members answer lookups from the store. Derived types are kept by discriminator string in one map
 * and by type in the other. Both maps start empty, so until MapDerivedTypes runs every lookup
 * falls back to T and StreamName.
 */
using System.Linq.Expressions;
using TaskManager.Common;
using TaskManager.Common.Exceptions;

namespace TaskManager.EventSourcing.Store;

public abstract class EventStreamMapper<T> : IMapEventStream<T>,
	EventStreamMapper<T>.IConfigureEventsTable,
	EventStreamMapper<T>.IConfigureStreamTable
{
	Type? _requiredScopeType;

	public PropertyMappingDescriptor? DiscriminatorPropertyMapping { get; private set; }
	public Type StreamType => typeof(T);
	public string StreamName { get; private set; } = typeof(T).Name;
	public string? StreamTableName { get; private set; }
	public string? EventsTableName { get; private set; }
	public bool HasDerivedTypesMapped => _derivedTypesMap.Any();
	public bool RequiresScope => _requiredScopeType is not null;

	protected void MapDerivedTypes<TProperty>(
		Expression<Func<T, TProperty>> discriminatorExpression,
		Action<DerivedTypesDiscriminatorMapBuilder> buildDiscriminatorMap
	)
	{
		// Accepts lambdas whose body is a member access or a conversion wrapping one, e.g. x =>
		// (object)x.Kind, and unwraps the conversion to reach the member.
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

		var discriminatorPropertyExpression = discriminatorExpression;
		// The discriminator is recorded as a descriptor of the selected property with the column
		// name TypeDescriptor and no value converter.
		DiscriminatorPropertyMapping = new PropertyMappingDescriptor<TProperty>(
			GetMemberInfo(discriminatorPropertyExpression),
			$"TypeDescriptor",
			null
		);
		DerivedTypesDiscriminatorMapBuilder builder = new();
		buildDiscriminatorMap(builder);
		_derivedTypesMap = builder.DerivedTypesMap;
		_discriminatorsMap = builder.DiscriminatorsMap;
		// Runs after the maps are copied, so a builder callback that maps nothing fails here.
		Assert.True<InvalidOperation>(
			_derivedTypesMap.Any(),
			"At least one derived type must be mapped"
		);
	}

	protected IConfigureStreamTable WithStreamTable(string tableName)
	{
		StreamTableName = tableName;
		return this;
	}

	protected IConfigureEventsTable WithEventsTable(string tableName)
	{
		EventsTableName = tableName;
		return this;
	}

	protected void HasName(string streamName)
	{
		StreamName = streamName;
	}

	protected void IsScoped<TScope>() where TScope : IEventsStreamScope
	{
		// Only one scope type may be set per mapper; a second call fails the assertion.
		Assert.True<InvalidOperation>(_requiredScopeType is null, "Scope already defined");
		_requiredScopeType = typeof(TScope);
	}


	public Type GetStreamTypeByDiscriminatorValue(string value)
	{
		var result = StreamType;

		// TryGetValue leaves result null on a miss, so an unknown value is reset to T; with no
		// derived types the value is ignored and T is returned.
		if (HasDerivedTypesMapped && !_derivedTypesMap.TryGetValue(value, out result))
		{
			result = StreamType;
		}

		return result;
	}

	public string GetStreamDiscriminatorValue(Type streamHeadStreamType)
	{
		if (!HasDerivedTypesMapped)
		{
			return StreamName;
		}

		// The indexer throws KeyNotFoundException for a type that was never mapped.
		return _discriminatorsMap[streamHeadStreamType];
	}

	public IIdentityEntity CreateStreamId(string id) =>
		Id<T>.Parse(id);

	IReadOnlyDictionary<string, Type> _derivedTypesMap =
		new Dictionary<string, Type>().AsReadOnly();

	IReadOnlyDictionary<Type, string> _discriminatorsMap =
		new Dictionary<Type, string>().AsReadOnly();

	/// <summary>
	/// Explicit implementations let the same WithReadQueryHint name set a different hint, depending
	/// on whether the caller holds the interface returned by WithEventsTable or by WithStreamTable.
	/// </summary>
	void IConfigureEventsTable.WithReadQueryHint(string hint)
	{
		EventsTableReadQueryHint = hint;
	}

	void IConfigureStreamTable.WithReadQueryHint(string hint)
	{
		StreamTableReadQueryHint = hint;
	}

	public string StreamTableReadQueryHint { get; private set; } = string.Empty;
	public string EventsTableReadQueryHint { get; private set; } = string.Empty;

	/// <summary>
	/// False when no scope was declared; otherwise true if the scope's runtime type is TScope or
	/// derives from or implements it.
	/// </summary>
	public bool IsScopeSupported(IEventsStreamScope eventsStreamScope) =>
		_requiredScopeType?.IsAssignableFrom(
			eventsStreamScope.GetType()
		) ?? false;

	public interface IConfigureStreamTable
	{
		void WithReadQueryHint(string hint);
	}

	public interface IConfigureEventsTable
	{
		void WithReadQueryHint(string hint);
	}
}
