/*
 * Converts a nullable Id<T> to and from JSON. It writes the id's string, and reads a string or
 * integer token as the id's text. It also accepts a legacy object whose first property is "$type":
 * it looks up the property that holds the value for that type and reads an integer from it. A null
 * token gives null, and other token types raise JsonSerializationException.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TaskManager.Common;

public class IdJsonConverter<T> : JsonConverter<Id<T>?>
{
    public override void WriteJson(JsonWriter writer, Id<T>? value, JsonSerializer serializer)
    {
        if (!value.HasValue)
        {
            writer.WriteNull();
            return;
        }

        writer.WriteValue(value.ToString());
    }

    /// <summary>
    /// Maps each legacy type name to the property that holds its numeric id. A type name not listed
    /// here makes the lookup throw KeyNotFoundException.
    /// </summary>
    private static readonly Dictionary<string, string> KnownLegacyComplexIdentifiers =
        new Dictionary<string, string>
        {
            {"TaskManager.Domain.Collaborators.CollaboratorId, TaskManager.Domain", "Value"},
            {"TaskManager.Domain.Issues.IssueIdentifier, TaskManager.Domain", "Id"}
        };

    public override Id<T>? ReadJson(JsonReader reader, Type objectType, Id<T>? existingValue, bool hasExistingValue, JsonSerializer serializer)
    {
        if (reader.TokenType == JsonToken.Null)
            return null;

        if (reader.TokenType == JsonToken.String && reader.Value != null)
        {
            return new Id<T>(reader.Value.ToString()!);
        }

        if (reader.TokenType == JsonToken.Integer && reader.Value != null)
        {
            return new Id<T>(reader.Value.ToString()!);
        }

        // Legacy support for object identifiers serialization

        if (reader.TokenType == JsonToken.StartObject)
        {
            var id = Id<T>.Unknown;
            if (reader.Read() && reader.Value?.ToString() == "$type")
            {
                reader.Read();
                var legacyIdType = reader.Value?.ToString() ?? string.Empty;
                var valueFieldName = KnownLegacyComplexIdentifiers[legacyIdType];
                while (reader.Read() && reader.TokenType != JsonToken.EndObject)
                {
                    if (reader.Value?.ToString() == valueFieldName)
                    {
                        reader.Read();
                        // Only an integer value is accepted here; ReadId throws for a string or
                        // any other type.
                        id = ReadId(JToken.FromObject(reader.Value!));
                        break;
                    }
                }
            }

            // Reads past any remaining properties so the reader stops on the object's EndObject,
            // leaving the next token for the caller.
            while (reader.TokenType != JsonToken.EndObject)
            {
                reader.Read();
            }

            if (id == default) throw new JsonSerializationException("Unknown value");

            return id;
        }

        throw new JsonSerializationException("Unknown value");
    }

    private Id<T> ReadId(JToken token)
    {
        if (token.Type == JTokenType.Integer)
            return new Id<T>(token.Value<long>().ToString());
            
        throw new JsonSerializationException("Unknown type");
    }
}
