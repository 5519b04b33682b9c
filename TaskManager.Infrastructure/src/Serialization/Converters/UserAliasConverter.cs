/*
 * Stores a UserAlias in JSON as its ToString text and reads a string token back into one. A null
 * token reads as null, and any other token throws.
 */
using System;
using Newtonsoft.Json;
using TaskManager.Domain.Users;

namespace TaskManager.Infrastructure.Serialization.Converters;

public class UserAliasConverter : JsonConverter<UserAlias?>
{
    public override void WriteJson(JsonWriter writer, UserAlias? value, JsonSerializer serializer)
    {
        writer.WriteValue(value.ToString());
    }

    public override UserAlias? ReadJson(JsonReader reader, Type objectType, UserAlias? existingValue,
        bool hasExistingValue, JsonSerializer serializer)
    {
        if (reader.TokenType == JsonToken.Null) return null;

        if (reader.TokenType == JsonToken.String && reader.Value != null)
            return new UserAliasProxy(reader.Value.ToString()!);

        throw new JsonSerializationException("Unknown value");
    }

    /// <summary>
    /// Reading yields this private subclass, which passes the string to the UserAlias base
    /// constructor. The runtime type of every deserialized alias is therefore UserAliasProxy.
    /// </summary>
    private class UserAliasProxy : UserAlias
    {
        public UserAliasProxy(string value) : base(value!)
        {
        }
    }
}
