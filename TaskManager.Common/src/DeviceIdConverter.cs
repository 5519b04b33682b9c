/*
 * Writes a DeviceId as its bare string. On reading, a non-string token, a null or an empty string
 * becomes DeviceId.Unknown instead of an error.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace TaskManager.Common;

public class DeviceIdConverter : JsonConverter<DeviceId>
{
    public override void WriteJson(JsonWriter writer, DeviceId value, JsonSerializer serializer)
    {
        writer.WriteValue(value.Value);
    }

    public override DeviceId ReadJson(JsonReader reader, Type objectType, DeviceId existingValue, bool hasExistingValue, JsonSerializer serializer)
    {
        if (reader.TokenType != JsonToken.String)
            return DeviceId.Unknown;

        if (reader.Value is not string token) return DeviceId.Unknown;

        if (string.IsNullOrEmpty(token)) return DeviceId.Unknown;

        // Whitespace-only text still reaches the constructor, whose NotEmpty check throws
        // ArgumentRequired.
        return new DeviceId(token);
    }
}
