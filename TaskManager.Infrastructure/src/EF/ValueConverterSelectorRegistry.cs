/*
 * Extends EF Core's converter selection with converters registered in static, process-wide
 * registries. One registry is keyed by model type; the other maps generic type definitions to open
 * generic converters. Select first yields the base selector's converters. When no provider type is
 * asked for, it closes matching generic converters over the model's type arguments and registers
 * them. It then yields one ValueConverterInfo for each registered converter whose provider type
 * appears in its ValueConverter<,> base chain.
 */
using System.Collections.Concurrent;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using TaskManager.Common;
using TaskManager.Common.Exceptions;

namespace TaskManager.Infrastructure.EF;

public class ValueConverterSelectorRegistry : ValueConverterSelector
{
	private static readonly ConcurrentDictionary<Type, ConcurrentBag<Type>> ConvertersRegistry =
		new ConcurrentDictionary<Type, ConcurrentBag<Type>>();

	private static readonly ConcurrentDictionary<Type, ConcurrentBag<Type>> GenericConvertersRegistry =
		new ConcurrentDictionary<Type, ConcurrentBag<Type>>();

	private static readonly object syncRoot = new object();

	/// <summary>
	/// Per-instance cache keyed by non-nullable model type and provider type; GetOrAdd keeps the
	/// first info for a pair, so a second converter with the same provider type yields that same
	/// info.
	/// </summary>
	private readonly ConcurrentDictionary<(Type ModelClrType, Type? ProviderClrType), ValueConverterInfo> _converters =
		new ConcurrentDictionary<(Type ModelClrType, Type? ProviderClrType), ValueConverterInfo>();

	public ValueConverterSelectorRegistry(ValueConverterSelectorDependencies dependencies) : base(dependencies)
	{
	}

	public static void RegisterConverter<TModel, TConverter>()
	{
		RegisterConverter(typeof(TModel), typeof(TConverter));
	}

	public static void RegisterConverter(Type modelType, Type converterType)
	{
		if (!ConvertersRegistry.TryGetValue(modelType, out var knownConverters) && knownConverters == null)
		{
			// Double-checked creation under the lock gives concurrent first registrations of a
			// type a single bag. The Add below runs outside the lock, and the bag keeps duplicates
			// as separate entries.
			lock (syncRoot)
			{
				if (!ConvertersRegistry.TryGetValue(modelType, out knownConverters))
				{
					knownConverters = new ConcurrentBag<Type>();
					ConvertersRegistry.TryAdd(modelType, knownConverters);
				}
			}
		}

		knownConverters.Add(converterType);
	}

	public static void RegisterGenericConverter(Type genericModelType, Type genericConverterType)
	{
		// Both must be generic types, since Select later closes the converter over the model's
		// type arguments.
		Assert.True<ArgumentRequired>(genericModelType.IsGenericType, "Generic model type required");
		Assert.True<ArgumentRequired>(genericConverterType.IsGenericType, "Generic converter type required");

		if (!GenericConvertersRegistry.TryGetValue(genericModelType, out var knownConverters) && knownConverters == null)
		{
			lock (syncRoot)
			{
				if (!GenericConvertersRegistry.TryGetValue(genericModelType, out knownConverters))
				{
					knownConverters = new ConcurrentBag<Type>();
					GenericConvertersRegistry.TryAdd(genericModelType, knownConverters);
				}
			}
		}

		knownConverters.Add(genericConverterType);
	}

	public override IEnumerable<ValueConverterInfo> Select(Type? modelClrType, Type? providerClrType = null)
	{
		foreach (var info in base.Select(modelClrType, providerClrType))
		{
			yield return info;
		}

		var nonNullableModelType = UnwrapNullableType(modelClrType);

		// When a provider type is requested, only the base selector's converters are returned.
		if (UnwrapNullableType(providerClrType) != null)
		{
			yield break;
		}

		if (nonNullableModelType!.IsGenericType)
		{
			var genericModelType = nonNullableModelType!.GetGenericTypeDefinition();

			ConcurrentBag<Type> knownConverters = null;

			if (GenericConvertersRegistry.TryGetValue(genericModelType, out knownConverters))
			{
				var typeArgs = nonNullableModelType!.GenericTypeArguments;

				foreach (var knownConverterType in knownConverters)
				{
					// E.g. a model Foo<int> with a registered converter Conv<> gives Conv<int>,
					// which is then registered for Foo<int> and picked up below.
					var converterType = knownConverterType.MakeGenericType(typeArgs);
					RegisterConverter(nonNullableModelType!, converterType);
				}
			}
		}

		if (!ConvertersRegistry.TryGetValue(nonNullableModelType!, out var knownNotNullableConverters))
		{
			yield break;
		}

		foreach (var converterType in knownNotNullableConverters)
		{
			// Walks up the base types until it finds ValueConverter<TModel, TProvider>; the
			// provider type is its second argument. Converters that never derive from it are
			// skipped.
			var baseType = converterType.BaseType;

			var targetGenericType = typeof(ValueConverter<,>);
			Type converterProvidingClrType = null;

			while (baseType != null)
			{
				if (baseType.IsGenericType && baseType.GetGenericTypeDefinition() == targetGenericType)
				{
					converterProvidingClrType = baseType.GenericTypeArguments[1];
					break;
				}

				baseType = baseType.BaseType;
			}

			if (converterProvidingClrType == null)
			{
				continue;
			}

			// The info keeps the original, possibly nullable, model type. The factory calls the
			// converter's constructor with the mapping hints as its only argument, so a registered
			// converter must have a constructor that accepts them.
			yield return _converters.GetOrAdd((nonNullableModelType!, converterProvidingClrType), k =>
				new ValueConverterInfo(
					modelClrType,
					converterProvidingClrType,
					info => (ValueConverter)Activator.CreateInstance(converterType, info.MappingHints)!));
		}
	}

	private static Type UnwrapNullableType(Type type)
	{
		if (type == null)
		{
			return null;
		}

		// E.g. int? becomes int; non-nullable types come back unchanged and null stays null.
		return Nullable.GetUnderlyingType(type) ?? type;
	}
}
