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

            // Values already read as dates are used as they are; text is parsed with the current
            // culture and keeps its clock time, whatever offset it carries, before the Kind is dropped.
            var value = reader.Value;
            DateTime v;
            if (value is DateTime dateTime)
                v = dateTime;
            else if (value is DateTimeOffset dateTimeOffset)
                v = dateTimeOffset.DateTime;
            else
                v = DateTimeOffset.Parse(value.ToString()).DateTime;
            return DateTime.SpecifyKind(v, DateTimeKind.Unspecified);
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(DateTime) || objectType == typeof(DateTime?);
        }
    }
}
