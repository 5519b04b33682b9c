/*
 * Supplies a JsonConverter for closed Id<T> types by building IdJsonConverter<T> through
 * reflection, and returns null for every other type. Results are cached in static dictionaries, so
 * all instances share them: built converters in IdsConverters, and types already known to need
 * none in IgnoredTypes. That way each type pays for the reflection at most once per process.
 */
namespace TaskManager.Infrastructure.Events
{
    using System;
    using System.Collections.Concurrent;
    using System.Linq;
    using Common;
    using Newtonsoft.Json;

    public class IdJsonConvertersRegistry : IJsonConvertersRegistry
    {
        private static readonly ConcurrentDictionary<Type, JsonConverter> IdsConverters =
            new ConcurrentDictionary<Type, JsonConverter>();

        private static readonly ConcurrentDictionary<Type, byte> IgnoredTypes = new ConcurrentDictionary<Type, byte>();
        private static readonly Type GenericConverterType = typeof(IdJsonConverter<>);
        private static readonly Type GenericIdType = typeof(Id<>);

        public JsonConverter ResolveContractConverter(Type objectType)
        {
            // Primitives return straight away and are never cached.
            if (objectType.IsPrimitive)
            {
                return null;
            }

            // This check runs before the converter cache, so a type recorded as ignored is never
            // looked at again.
            if (IgnoredTypes.ContainsKey(objectType))
            {
                return null;
            }

            JsonConverter converter;

            // Example: the first request for Id<Issue> misses the cache and is generic with
            // definition Id<>, so it gets IdJsonConverter<Issue>. List<int> is also generic but
            // has a different definition, so it falls through and ends up ignored.
            if (!IdsConverters.TryGetValue(objectType, out converter) && objectType.IsGenericType)
            {
                var genericTypeDefinition = objectType.GetGenericTypeDefinition();
                var idType = objectType.GenericTypeArguments.First();
                if (genericTypeDefinition == GenericIdType)
                {
                    // This needs a public parameterless constructor; if there is none,
                    // GetConstructor returns null and Invoke throws NullReferenceException. Two
                    // threads can each build a converter. TryAdd keeps the first one stored, and
                    // each caller still returns its own.
                    converter = (JsonConverter)GenericConverterType.MakeGenericType(idType).GetConstructor(Type.EmptyTypes).Invoke(null);
                    IdsConverters.TryAdd(objectType, converter);
                }
            }

            if (converter == null)
            {
                // The byte value is unused; the dictionary is used as a concurrent set of types
                // that resolve to no converter.
                IgnoredTypes.TryAdd(objectType, 0);
            }

            return converter;
        }
    }
}
