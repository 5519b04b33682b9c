/*
 * Holds the converter set that UseEventsJsonSerializerSettings adds for the serializer that writes
 * no type names. Compared with EventsJsonConverters, it adds creation converters for delays,
 * comment content and description content. It has no issue-order or user-keyed dictionary
 * converters. The only instance is the static JsonConverters, and its converter objects are shared
 * by every settings object they are added to.
 */
namespace TaskManager.Infrastructure.Events
{
    using System.Collections;
    using System.Collections.Generic;
    using Common;
    using Domain.Collaborators;
    using Infrastructure.Serialization.Converters;
    using Newtonsoft.Json;

    public class EventsJsonConvertersEx : IEnumerable<JsonConverter>
    {
        private readonly IEnumerable<JsonConverter> _converters;

        public static readonly EventsJsonConvertersEx JsonConverters = new EventsJsonConvertersEx();

        /// <summary>
        /// When several converters accept the same type, Newtonsoft.Json takes the first one
        /// listed, so this order matters there.
        /// </summary>
        private EventsJsonConvertersEx() =>
            _converters = new JsonConverter[]
            {
                new CorrelationIdJsonConverter(),
                new ConcreteTypeConverter<ICollaboratorDisplayName, CollaboratorsNamesRegistry.CollaboratorDisplayName>(),
                new DateOnlyJsonConverter(),
                new DelayJsonCreationConverter(),
                new CommentContentJsonCreationConverter(),
                new DescriptionContentJsonCreationConverter(),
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
