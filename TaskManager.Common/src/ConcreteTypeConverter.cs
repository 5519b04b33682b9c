/*
 * A Newtonsoft.Json converter that reads JSON declared as TAbstract into a new TConcrete. It
 * creates that instance through its parameterless constructor, public or not, and then lets the
 * serializer's Populate fill it. Writing is handed straight back to the serializer.
 */
using System.Reflection;
using Newtonsoft.Json;

namespace TaskManager.Common;

public class ConcreteTypeConverter<TAbstract, TConcrete> : JsonConverter
{
    private static readonly object[] EmptyParameters = new object[0];
    /// <summary>
    /// Cached for each closed generic type after the first successful lookup. A failed lookup is
    /// not stored, so every later read looks again and throws again.
    /// </summary>
    private static ConstructorInfo? DefaultConstructor;

    public override bool CanConvert(Type objectType)
    {
        return objectType == typeof(TAbstract);
    }

    public override object ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
    {
        if (reader.TokenType == JsonToken.Null)
        {
            // A JSON null gives a null result, and no instance is created.
            return null!;
        }

        var target = CreateEmptyInstance();
        serializer.Populate(reader, target);
        return target;
    }

    public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
    {
        serializer.Serialize(writer, value);
    }

    private static object CreateEmptyInstance()
    {
        return GetDefaultConstructorInfo().Invoke(EmptyParameters);
    }

    private static ConstructorInfo GetDefaultConstructorInfo()
    {
        if (DefaultConstructor == null)
        {
            DefaultConstructor = typeof(TConcrete)
                .GetConstructor(
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                    null,
                    Type.EmptyTypes,
                    null);
            if (DefaultConstructor == null)
            {
                throw new JsonSerializationException($"No default constructor found for {typeof(TConcrete)}");
            }
        }

        return DefaultConstructor;
    }
}
