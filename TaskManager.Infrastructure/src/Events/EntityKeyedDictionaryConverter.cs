/*
 * Reads and writes dictionaries keyed by Id<TEntity> as JSON objects whose property names are the
 * ids' string values. Writing emits one property per entry, and each value is serialized normally.
 * Reading accepts null, an empty object, a plain object of id-named properties, or an object whose
 * first property is a $type naming a generic Dictionary, with the entries following that marker.
 * Every value passes through the overridable ConvertValue, so subclasses can change how entries
 * are deserialized.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using TaskManager.Common;

namespace TaskManager.Infrastructure.Events
{
    public class EntityKeyedDictionaryConverter<TEntity, TType> : JsonConverter<IDictionary<Id<TEntity>, TType>>
    {
        public override void WriteJson(JsonWriter writer, IDictionary<Id<TEntity>, TType> value, JsonSerializer serializer)
        {
            if (value == null)
            {
                writer.WriteNull();
                return;
            }

            writer.WriteStartObject();

            foreach (var kvp in value)
            {
                writer.WritePropertyName(kvp.Key.Value);
                serializer.Serialize(writer, kvp.Value);
            }

            writer.WriteEndObject();
        }

        public override IDictionary<Id<TEntity>, TType> ReadJson(JsonReader reader, Type objectType, IDictionary<Id<TEntity>, TType> existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }

            if (reader.TokenType == JsonToken.StartObject)
            {
                // Moves from StartObject to the first property name, or straight to EndObject for
                // {}.
                reader.Read();
                
                if (reader.TokenType == JsonToken.EndObject)
                {
                    return new Dictionary<Id<TEntity>, TType>();
                }

                // A leading $type property, as Json.NET writes when type names are enabled, is
                // consumed together with its value before the entries are read.
                if ((string)reader.Value == "$type")
                {
                    reader.Read();
                    var collectionType = (string)reader.Value;
                    // Only a type name starting with System.Collections.Generic.Dictionary is
                    // accepted. After it, the reader is advanced onto the first entry's property
                    // name.
                    if (collectionType.StartsWith("System.Collections.Generic.Dictionary"))
                    {
                        reader.Read();
                        return ReadFromDictionary(reader, serializer);
                    }
                    else
                    {
                        throw new JsonSerializationException("Unknown $type value " + collectionType);
                    }
                }
                return TryReadJsDictionary(reader, serializer);
            }

            throw new JsonSerializationException("Unexpected token!");
        }

        /// <summary>
        /// Expects the reader on a property name. Each step reads the name, moves onto the value,
        /// converts it, then moves to the next name or to EndObject. A repeated key makes
        /// Dictionary.Add throw ArgumentException.
        /// </summary>
        private IDictionary<Id<TEntity>, TType> TryReadJsDictionary(JsonReader reader, JsonSerializer serializer)
        {
            var data = new Dictionary<Id<TEntity>, TType>();

            var propertyName = reader.Value as string;
            if (propertyName == null)
            {
                throw new JsonSerializationException($"Expected string value instead {reader.Value}");
            }

            reader.Read();
            data.Add((Id<TEntity>)propertyName, ConvertValue(reader, serializer));

            reader.Read();
            while (reader.TokenType != JsonToken.EndObject)
            {
                propertyName = (string)reader.Value;
                reader.Read();
                data.Add((Id<TEntity>)propertyName, ConvertValue(reader, serializer));
                reader.Read();
            }

            return data;
        }

        /// <summary>
        /// Called with the reader on the value's first token. Deserialize leaves it on the value's
        /// last token, which is why callers Read once more afterwards.
        /// </summary>
        protected virtual TType ConvertValue(JsonReader reader, JsonSerializer serializer)
        {
            return (TType)serializer.Deserialize(reader, typeof(TType));
        }

        /// <summary>
        /// Entered with the reader on the first property after $type, and loops until EndObject.
        /// Keys are wrapped with the Id constructor, and duplicates throw from Add.
        /// </summary>
        private IDictionary<Id<TEntity>, TType> ReadFromDictionary(JsonReader reader, JsonSerializer serializer)
        {
            var data = new Dictionary<Id<TEntity>, TType>();
            while (reader.TokenType != JsonToken.EndObject)
            {
                var key = (string)reader.Value;
                reader.Read();
                try
                {
                    var value = ConvertValue(reader, serializer);
                    data.Add(new Id<TEntity>(key), value);
                    reader.Read();
                }
                catch
                {
                    throw;
                }
            }

            return data;
        }
    }
}
