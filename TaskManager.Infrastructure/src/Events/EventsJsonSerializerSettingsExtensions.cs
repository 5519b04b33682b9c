namespace TaskManager.Infrastructure.Events
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Serialization;

    public class ObsoleteTypeNameHandlingEventsJsonSerializerSettings : JsonSerializerSettings
    {
        public ObsoleteTypeNameHandlingEventsJsonSerializerSettings() => this.UseObsoleteTypeNameHandlingEventsJsonSerializerSettings();
    }

    public class EventsJsonSerializerSettings : JsonSerializerSettings
    {
        public EventsJsonSerializerSettings(NamingStrategy namingStrategy = null) => this.UseEventsJsonSerializerSettings(namingStrategy);
    }

    public static class EventsJsonSerializerSettingsExtensions
    {
        /// <summary>
        /// Writes a .NET type name for every object and collection, so the data can be read back
        /// without knowing the type beforehand. Uses EventsJsonConverters, not the
        /// EventsJsonConvertersEx set.
        /// </summary>
        public static JsonSerializerSettings UseObsoleteTypeNameHandlingEventsJsonSerializerSettings(this JsonSerializerSettings jsonSettings)
        {
            jsonSettings.TypeNameHandling = TypeNameHandling.All;
            // Allows events that only have a private parameterless constructor to be created.
            jsonSettings.ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor;
            jsonSettings.ContractResolver = new PrivateResolver(new IdJsonConvertersRegistry());

            foreach (var c in EventsJsonConverters.JsonConverters)
            {
                jsonSettings.Converters.Add(c);
            }

            return jsonSettings;
        }

        public static JsonSerializerSettings UseEventsJsonSerializerSettings(
            this JsonSerializerSettings jsonSettings,
            NamingStrategy namingStrategy = null)
        {
            // No $type metadata is written, so JSON written with these settings can be read back
            // only when the caller gives the target type.
            jsonSettings.TypeNameHandling = TypeNameHandling.None;
            jsonSettings.ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor;
            // With a null naming strategy, property names are written exactly as declared.
            jsonSettings.ContractResolver = new PrivateResolver(new IdJsonConvertersRegistry())
                                            {
                                                NamingStrategy = namingStrategy
                                            };

            // to be able to create new objects other than
            // return the same object w/o modifications (e.g. field initializers return same value)
            // so we can't just deserialize json into existing object and get new object properties updated only.
            // but we can deserialize into already existing object. this will add all values from serialized json to existing collections
            // though this is desired behavior, since json in event serialized by server,
            // what means we can create all objects w/o this serializer customization, enabling object creation for aggregates
            // but then, the problem of aggregate version will appear, since it's own property.
            // so, having it at least false - any other not deserialized but empty, which is wrong - so we will have more errors in any case,
            // except the error to make such initializer of aggregate version = 0
            jsonSettings.ObjectCreationHandling = ObjectCreationHandling.Replace;

            // This is the EventsJsonConvertersEx set, which differs from the set used by the
            // obsolete settings.
            foreach (var c in EventsJsonConvertersEx.JsonConverters)
            {
                jsonSettings.Converters.Add(c);
            }

            return jsonSettings;
        }

        /// <summary>
        /// Contract resolver that first asks the converters registry for a contract converter
        /// and falls back to the base resolver otherwise.
        ///
        /// It serializes public and non-public instance properties and marks
        /// properties that have a non-public setter as writable, so that their values
        /// are restored on deserialization.
        /// </summary>
        private class PrivateResolver : DefaultContractResolver
        {
            private readonly IJsonConvertersRegistry _jsonConvertersRegistry;

            public PrivateResolver(IJsonConvertersRegistry jsonConvertersRegistry) => this._jsonConvertersRegistry = jsonConvertersRegistry;

            /// <summary>
            /// The registry's converter wins. A null result, or a null registry, falls back to the
            /// default resolution.
            /// </summary>
            protected override JsonConverter ResolveContractConverter(Type objectType) =>
                this._jsonConvertersRegistry?.ResolveContractConverter(objectType) ?? base.ResolveContractConverter(objectType);

            /// <summary>
            /// Only properties are returned, both public and non-public instance ones; fields are
            /// never serialized. Private properties declared on base classes are not returned by
            /// reflection, so they are skipped.
            /// </summary>
            protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization) =>
                type.GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                    .Select(p => this.CreateProperty(p, memberSerialization))
                    .ToList();

            protected override JsonProperty CreateProperty(System.Reflection.MemberInfo member, MemberSerialization memberSerialization)
            {
                var prop = base.CreateProperty(member, memberSerialization);

                // The base resolver reports a property with a non-public setter as not writable.
                // Properties with no setter at all stay read-only.
                if (!prop.Writable)
                {
                    if ((member as System.Reflection.PropertyInfo)?.GetSetMethod(true) != null)
                    {
                        prop.Writable = true;
                    }
                }

                return prop;
            }
        }
    }
}
