/*
 * Holds the fixed set of Newtonsoft.Json converters that
 * UseObsoleteTypeNameHandlingEventsJsonSerializerSettings adds to the type-name-handling settings.
 * Compared with EventsJsonConvertersEx, it adds the issue-order converter and three user-keyed
 * dictionary converters. It leaves out the delay, comment-content and description-content creation
 * converters. The constructor is private, so the static instance is the only one, and its
 * converter objects are shared by every settings object they are added to.
 */
namespace TaskManager.Infrastructure.Events
{
    using System.Collections;
    using System.Collections.Generic;
    using Common;
    using Domain.Collaborators;
    using Domain.Cycles;
    using Domain.Users;
    using Infrastructure.Serialization.Converters;
    using Newtonsoft.Json;

    public class EventsJsonConverters : IEnumerable<JsonConverter>
    {
        private readonly IEnumerable<JsonConverter> _converters;

        public static readonly EventsJsonConverters JsonConverters = new EventsJsonConverters();

        /// <summary>
        /// Newtonsoft.Json uses the first converter in a settings' Converters list whose CanConvert
        /// accepts a type. Where two entries could match the same type, their order here decides
        /// which one runs.
        /// </summary>
        private EventsJsonConverters() =>
            _converters = new JsonConverter[]
            {
                new CorrelationIdJsonConverter(),
                new IssuesOrderDictionaryConverter(),
                new EntityKeyedDictionaryConverter<User, System.DateTime>(),
                new EntityKeyedDictionaryConverter<User, int>(),
                new EntityKeyedDictionaryConverter<User, DayWithMonthShift>(),
                new ConcreteTypeConverter<ICollaboratorDisplayName, CollaboratorsNamesRegistry.CollaboratorDisplayName>(),
                new DateOnlyJsonConverter(),
                new DeviceIdConverter(),
                new ActivityTypeJsonConverter(),
                new ActivityStreamItemJsonCreationConverter(),
                new IssueNotificationTypeJsonConverter(),
                new IssueNotificationStateJsonConverter(),
                new ReactionTypeConverter(),
                new UserAliasConverter(),
                new ConversationMessageConverter()
            };

        public IEnumerator<JsonConverter> GetEnumerator() => _converters.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
