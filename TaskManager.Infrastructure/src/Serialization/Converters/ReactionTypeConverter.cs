/*
 * Stores a nullable ReactionType in JSON as its ToString text and reads it back through
 * ReactionType.TryParse; a null value is written and read as JSON null.
 */
using Newtonsoft.Json;
using TaskManager.Domain.Reactions;

namespace TaskManager.Infrastructure.Serialization.Converters;

public class ReactionTypeConverter : JsonConverter<ReactionType?>
{
    public override void WriteJson(JsonWriter writer, ReactionType? value, JsonSerializer serializer)
    {
        if (value == null)
        {
            writer.WriteNull();
            return;
        }

        writer.WriteValue(value.ToString());
    }

    public override ReactionType? ReadJson(JsonReader reader, Type objectType, ReactionType? existingValue,
        bool hasExistingValue, JsonSerializer serializer)
    {
        if (reader.TokenType == JsonToken.Null) return null;

        // Only a string token that TryParse accepts yields a value. A number, an object or an
        // unrecognised string falls through to the exception, whose message names the token type.
        if (reader.TokenType == JsonToken.String && reader.Value != null && ReactionType.TryParse(reader.Value.ToString(), out var reaction))
            return reaction;

        throw new JsonSerializationException($"Unexpected token {reader.TokenType} when parsing reaction type.");
    }
}
