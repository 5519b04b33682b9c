/*
 * Stores a CorrelationId as its string form and restores it with TryParse when reading.
 */
using Newtonsoft.Json;
using System;
using TaskManager.EventSourcing;

namespace TaskManager.Infrastructure.Events
{
    public class CorrelationIdJsonConverter : JsonConverter<CorrelationId>
    {
        public override void WriteJson(JsonWriter writer, CorrelationId value, JsonSerializer serializer)
        {
            writer.WriteValue(value.ToString());
        }

        public override CorrelationId ReadJson(JsonReader reader, Type objectType, 
                                               CorrelationId existingValue, bool hasExistingValue, 
                                               JsonSerializer serializer)
        {
            CorrelationId correlationId;
            // A token that is not a string becomes null here. If parsing fails, the value already
            // on the target is returned instead, which is the default when there was none.
            var successfullyParsed = CorrelationId.TryParse(reader.Value as string, out correlationId);
            return successfullyParsed ? correlationId : existingValue;
        }
    }
}
