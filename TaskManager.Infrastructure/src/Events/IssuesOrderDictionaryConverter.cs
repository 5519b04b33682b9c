/*
 * Converts issue-order sequences (issue id to position) to and from JSON. It always writes a plain
 * object such as {"a":1,"b":2}. ReadJson looks at the first property and dispatches between three
 * layouts: a plain object, a type-name-handling object whose $type names a Dictionary with the
 * entries following in the same object, or one whose $type names a List or KeyValuePair with a
 * $values array of {Key, Value} objects. Every reading path leaves the reader on the closing token
 * of the outer object, where Newtonsoft.Json expects a converter to stop.
 */
namespace TaskManager.Infrastructure.Events
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Common;
    using Newtonsoft.Json;
    using TaskManager.Domain.Issues;

    public class IssuesOrderDictionaryConverter : JsonConverter<IEnumerable<KeyValuePair<Id<Issue>, int>>>
    {
        public override void WriteJson(
            JsonWriter writer,
            IEnumerable<KeyValuePair<Id<Issue>, int>> value,
            JsonSerializer serializer)
        {
            if (value == null)
            {
                writer.WriteNull();
                return;
            }

            // Each issue id's string value becomes a property name, so a repeated id in the
            // sequence is written as a repeated property.
            writer.WriteStartObject();
            foreach (var kvPair in value)
            {
                writer.WritePropertyName(kvPair.Key.Value);
                writer.WriteValue(kvPair.Value);
            }

            writer.WriteEndObject();
        }

        public override IEnumerable<KeyValuePair<Id<Issue>, int>> ReadJson(
            JsonReader reader,
            Type objectType,
            IEnumerable<KeyValuePair<Id<Issue>, int>> existingValue,
            bool hasExistingValue,
            JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }

            if (reader.TokenType == JsonToken.StartObject)
            {
                // Moves from StartObject to the first property name, or to EndObject when the
                // object is empty.
                reader.Read();
                if (reader.TokenType == JsonToken.EndObject)
                {
                    // {} reads as an empty sequence rather than null.
                    return Enumerable.Empty<KeyValuePair<Id<Issue>, int>>();
                }

                // A leading $type marks JSON written with type names, whose layout depends on the
                // named type.
                if (reader.Value as string == "$type")
                {
                    reader.Read();

                    var type = reader.Value as string;
                    // The read below moves from the $type value to the first real key, which is
                    // where ReadFromDictionary expects to start.
                    if (type.StartsWith("System.Collections.Generic.Dictionary"))
                    {
                        reader.Read(); // move to first key
                        return this.ReadFromDictionary(reader);
                    }

                    // The read below lands on the $values property name, which
                    // ReadFromKeyValuePair skips first.
                    if (type.StartsWith("System.Collections.Generic.List") ||
                        type.StartsWith("System.Collections.Generic.KeyValuePair`2"))
                    {
                        reader.Read(); // move to $values property name
                        return this.ReadFromKeyValuePair(reader);
                    }

                    throw new JsonSerializationException($"Unknown $type value {type}");
                }

                // With no $type, the reader is on the first property name, and the object is
                // treated as a plain id-to-integer map.
                return this.TryReadJsDictionary(reader);
            }

            // Arrays, scalars and any other top-level token are rejected.
            throw new JsonSerializationException("Unexpected token!");
        }

        /// <summary>
        /// Only the first pair is strictly checked: a string name and an Integer value. The
        /// remaining pairs are read without token checks. There, Convert.ToInt32 turns a null value
        /// into 0, and a non-numeric string throws FormatException. Example: {"12":3,"15":1} yields
        /// [("12",3),("15",1)]. The result is a list, so repeated names are kept. Names become ids
        /// through Id&lt;Issue&gt;'s explicit string conversion.
        /// </summary>
        private IEnumerable<KeyValuePair<Id<Issue>, int>> TryReadJsDictionary(JsonReader reader)
        {
            var items = new List<KeyValuePair<Id<Issue>, int>>();
            var name = reader.Value as string;
            if (name == null)
            {
                throw new JsonSerializationException($"Expected string value instead {reader.Value}");
            }

            reader.Read();
            if (reader.TokenType == JsonToken.Integer)
            {
                items.Add(new KeyValuePair<Id<Issue>, int>((Id<Issue>)name, Convert.ToInt32(reader.Value)));
            }
            else
            {
                throw new JsonSerializationException($"Unknown token {reader.TokenType}({reader.Value})");
            }

            reader.Read();
            while (reader.TokenType != JsonToken.EndObject)
            {
                var tail = (string)reader.Value;
                reader.Read();
                var value = Convert.ToInt32(reader.Value);
                reader.Read();
                items.Add(new KeyValuePair<Id<Issue>, int>((Id<Issue>)tail, value));
            }

            return items;
        }

        /// <summary>
        /// Expects "$values":[{"Key":12,"Value":3},...] with Key before Value and no other
        /// properties. Keys must be integer tokens: the long cast throws InvalidCastException for a
        /// string key. A key of 12 becomes the id "12". After the two opening reads the reader is
        /// on the first element's StartObject, or on EndArray when the array is empty. Each pass
        /// reads six tokens and ends on the next StartObject or EndArray.
        /// </summary>
        private IEnumerable<KeyValuePair<Id<Issue>, int>> ReadFromKeyValuePair(JsonReader reader)
        {
            reader.Read(); // skip $values property name
            reader.Read(); // skip array begin token
            var items = new List<KeyValuePair<Id<Issue>, int>>();
            while (reader.TokenType != JsonToken.EndArray)
            {
                reader.Read(); // skip startObject
                reader.Read(); // skip key property name
                var key = (long)reader.Value;
                reader.Read();
                reader.Read(); // skip value property name
                var value = (long)reader.Value;
                items.Add(new KeyValuePair<Id<Issue>, int>(new Id<Issue>(key.ToString()), (int)value));
                reader.Read();
                reader.Read(); // skip endObject token
            }

            // Steps from EndArray to the wrapper's EndObject.
            reader.Read();
            return items;
        }

        /// <summary>
        /// Starts on the first key, or on EndObject when only $type was present, and reads
        /// name/value pairs until EndObject. Dictionary.Add throws ArgumentException on a repeated
        /// key, unlike the plain-object path.
        /// </summary>
        private IEnumerable<KeyValuePair<Id<Issue>, int>> ReadFromDictionary(JsonReader reader)
        {
            var items = new Dictionary<Id<Issue>, int>();
            while (reader.TokenType != JsonToken.EndObject)
            {
                // read key
                var key = (string)reader.Value;

                // move to value
                reader.Read();

                var currentValue = Convert.ToInt32(reader.Value);

                items.Add(new Id<Issue>(key), currentValue);

                // move to next key
                reader.Read();
            }

            return items;
        }
    }
}
