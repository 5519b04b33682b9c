/*
 * Converts the project's nullable DateOnly to and from a JSON string in its yyyy-MM-dd ToString
 * and Parse form. A null value is written and read as JSON null.
 */
using Newtonsoft.Json;
using TaskManager.Common.Types;
using DateOnly = TaskManager.Common.Types.DateOnly;

namespace TaskManager.Common;

public class DateOnlyJsonConverter : JsonConverter<DateOnly?>
{
    public override void WriteJson(JsonWriter writer, DateOnly? value, JsonSerializer serializer)
    {
        if (!value.HasValue)
        {
            writer.WriteNull();
            return;
        }

        writer.WriteValue(value.ToString());
    }

    public override DateOnly? ReadJson(JsonReader reader, Type objectType, DateOnly? existingValue, bool hasExistingValue, JsonSerializer serializer)
    {
        if (reader.TokenType == JsonToken.Null)
            return null;

        if (reader.TokenType == JsonToken.String && reader.Value != null)
        {
            return DateOnly.Parse(reader.Value.ToString()!);
        }

        // Numbers, objects and any other token types are rejected rather than converted.
        throw new JsonSerializationException("Unknown value");
    }
}
