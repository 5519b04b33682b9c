/*
 * Converts CollaboratorData to and from JSON that carries only the user id. WriteJson emits an
 * object with a single userId property, or a JSON null for a null value. ReadJson walks the reader
 * token by token to the end of the current object, keeps the value of any property named UserId in
 * any letter case, and returns a new CollaboratorData with every other field left at its default.
 */
using System;
using Newtonsoft.Json;

namespace TaskManager.ReadModel.Common
{
    public class CollaboratorDataWithOnlyUserId : JsonConverter<CollaboratorData>
    {
        public override void WriteJson(JsonWriter writer, CollaboratorData value, JsonSerializer serializer)
        {
            if (value == null)
            {
                writer.WriteNull();
                return;
            }

            writer.WriteStartObject();
            writer.WritePropertyName("userId");
            writer.WriteValue(value.UserId);
            writer.WriteEndObject();
        }

        public override CollaboratorData ReadJson(JsonReader reader, Type objectType, CollaboratorData existingValue,
            bool hasExistingValue, JsonSerializer serializer)
        {
            string userId = null;
            var nestingLevel = 0;
            if (reader.TokenType == JsonToken.Null)
                return null;

            // nestingLevel counts open objects, so only the EndObject closing the outer object
            // stops the loop: starting on StartObject the level becomes 1, a nested object raises
            // it to 2, and its EndObject passes because 2 > 1.
            while (reader.TokenType != JsonToken.EndObject || nestingLevel > 1)
            {
                if (reader.TokenType == JsonToken.StartObject)
                    nestingLevel++;
                if (reader.TokenType == JsonToken.EndObject)
                    nestingLevel--;

                if (reader.TokenType == JsonToken.PropertyName)
                {
                    // The name is matched at any depth, so a UserId inside a nested object also
                    // sets the result.
                    if (string.Equals(reader.Value?.ToString(), "UserId", StringComparison.OrdinalIgnoreCase))
                    {
                        // ReadAsString moves the reader onto the value, and the Read below then
                        // moves past it.
                        userId = reader.ReadAsString();
                    }
                }

                reader.Read();
            }

            return new CollaboratorData()
            {
                UserId = userId
            };
        }
    }
}
