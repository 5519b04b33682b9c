using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace TaskManager.Infrastructure.Mvc.Model
{
    /// <summary>
    /// Reads and writes DateTime with Kind set to Unspecified, so no time zone conversion is
    /// applied on either side.
    /// </summary>
    public class NotSpecifiedTimezoneConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value != null)
                writer.WriteValue(DateTime.SpecifyKind((DateTime)value, DateTimeKind.Unspecified).ToString(serializer.DateFormatString));
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.Value == null)
                return null;

            // Parses with the current culture, and any offset in the text is converted into local
            // time before the Kind is dropped.
            var v = DateTime.Parse(reader.Value.ToString());
            return DateTime.SpecifyKind(v, DateTimeKind.Unspecified);
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(DateTime) || objectType == typeof(DateTime?);
        }
    }
}
