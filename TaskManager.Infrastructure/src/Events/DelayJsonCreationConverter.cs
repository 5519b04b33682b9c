/*
 * Deserializes a Delay by buffering the whole JSON token and choosing TimeBasedDelay or
 * InfiniteDelay from its DelayType string. The base creation converter then creates that class
 * through Create and fills it from a reader over the buffered token. A null token gives null, and
 * a missing or unknown DelayType throws ArgumentException.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using TaskManager.Domain;

namespace TaskManager.Infrastructure.Events
{
    public class DelayJsonCreationConverter : CustomCreationConverter<Delay>
    {
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var jsonValue = JToken.ReadFrom(reader);
            if (jsonValue.Type == JTokenType.Null)
            {
                return null;
            }

            var delayTypeProperty = jsonValue["DelayType"];
            if (delayTypeProperty == null)
            {
                throw new ArgumentException("Missing DelayType");
            }

            var delayType = delayTypeProperty.Value<string>();

            Type concreteDelayType = objectType;
            // Matching is exact and case-sensitive on the two names, and anything else throws. The
            // objectType starting value is therefore never used.
            switch (delayType)
            {
                case "TimeBased":
                    concreteDelayType = typeof(TimeBasedDelay);
                    break;
                case "Infinite":
                    concreteDelayType = typeof(InfiniteDelay);
                    break;

                default:
                    throw new ArgumentException($"Unknown DelayType '{delayType}'");
            }

            // A new reader replays the token consumed above, so the base can populate the chosen
            // instance.
            return base.ReadJson(jsonValue.CreateReader(), concreteDelayType, existingValue, serializer);
        }

        /// <summary>
        /// Accepts only the two concrete delay types selected in ReadJson.
        /// </summary>
        public override Delay Create(Type objectType)
        {
            if (objectType == typeof(InfiniteDelay))
            {
                return new InfiniteDelay();
            }
            if (objectType == typeof(TimeBasedDelay))
            {
                return new TimeBasedDelay();
            }

            throw new ArgumentException($"Unknown type '{objectType}'");
        }
    }
}
