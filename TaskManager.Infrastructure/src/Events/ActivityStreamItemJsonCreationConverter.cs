/*
 * Deserializes polymorphic issue activities from JSON. It buffers the whole token and reads its
 * ActivityType name. It then looks up the concrete class registered for that value and lets the
 * base creation converter create and populate that class. A companion converter reads and writes
 * ActivityType as its name string, the same form that Enum.Parse accepts on read.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using TaskManager.Domain.IssueActivities;

namespace TaskManager.Infrastructure.Events
{
    public class ActivityStreamItemJsonCreationConverter : CustomCreationConverter<IIssueActivity>
    {
        /// <summary>
        /// Built once, at type initialization. Every concrete IIssueActivity class in the assembly
        /// is instantiated through its parameterless constructor (non-public allowed) and keyed by
        /// the ActivityType it reports. If two classes report the same value, ToDictionary throws
        /// and the type fails to initialize.
        /// </summary>
        private static readonly Dictionary<ActivityType, Type> ActivitiesTypesMap = typeof(IIssueActivity).Assembly.GetTypes().Where(x => x.IsClass && !x.IsAbstract && typeof(IIssueActivity).IsAssignableFrom(x)).ToDictionary(x => ((IIssueActivity)Activator.CreateInstance(x, true)).ActivityType, x => x);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var jsonValue = JToken.ReadFrom(reader);
            if (jsonValue.Type == JTokenType.Null)
            {
                return null;
            }

            var activityTypeProperty = jsonValue["ActivityType"];
            if (activityTypeProperty == null)
            {
                throw new ArgumentException("Missing ActivityType");
            }

            var activityType = Enum.Parse<ActivityType>(activityTypeProperty.Value<string>());

            Type concreteActivityType;
            if (!ActivitiesTypesMap.TryGetValue(activityType, out concreteActivityType))
            {
                throw new ArgumentException("Unknown ActivityType " + activityTypeProperty.Value<string>());
            }

            // The original reader was consumed into jsonValue, so a fresh reader over the buffered
            // token is passed on. The base calls Create with the concrete type and fills the
            // result from that reader.
            return base.ReadJson(jsonValue.CreateReader(), concreteActivityType, existingValue, serializer);
        }

        public override IIssueActivity Create(Type objectType)
        {
            return (IIssueActivity)Activator.CreateInstance(objectType, true);
        }
    }

    public class ActivityTypeJsonConverter : StringEnumConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(ActivityType);
        }
    }
}
