/*
 * Two-way lookup between event names and event types, built by EventsTypesRegistryBuilder from
 * dictionaries it fills together so each name maps to one type and back.
 */
using System.Diagnostics.CodeAnalysis;

namespace TaskManager.EventSourcing
{
    public class EventsTypesRegistry
    {
        private readonly IReadOnlyDictionary<string, Type> _eventsByName;
        private readonly IReadOnlyDictionary<Type, string> _eventNameByType;

        public EventsTypesRegistry(
            IReadOnlyDictionary<string, Type> eventsByName,
            IReadOnlyDictionary<Type, string> eventNameByType)
        {
            _eventsByName = eventsByName;
            _eventNameByType = eventNameByType;
        }

        /// <summary>
        /// Throws KeyNotFoundException for a type that was not registered.
        /// </summary>
        public string GetEventName(Type eventType) =>
            _eventNameByType[eventType];

        public string GetEventName(IEvent @event) =>
            GetEventName(@event.GetType());

        /// <summary>
        /// Unlike GetEventName, a null or unknown name yields null rather than an exception.
        /// </summary>
        [return: NotNullIfNotNull(nameof(eventName))]
        public Type? GetEventType(string? eventName) =>
            eventName is null
                ? null
                : _eventsByName.TryGetValue(eventName, out var result)
                    ? result
                    : null;
    }
}
