/*
 * Serializes events to JSON and reads them back, using EventsJsonSerializerSettings. Those
 * settings use the private-member resolver, ObjectCreationHandling.Replace and the
 * EventsJsonConvertersEx set. Callers must always supply the target event type, because the JSON
 * carries none.
 */
namespace TaskManager.Infrastructure.Events
{
    using System;
    using System.IO;
    using EventSourcing;
    using EventsSourcing;
    using Newtonsoft.Json;

    /// <summary>
    /// Events serializer based on Newtonsoft.Json.
    ///
    /// Type names are not written into the JSON; the event type is given
    /// explicitly when an event is deserialized.
    /// </summary>
    public class EventsSerializer : ISerializeEvent, IDeserializeEvent
    {
        public static readonly EventsSerializer Instance = new EventsSerializer();

        private readonly JsonSerializerSettings _settings;
        private readonly JsonSerializer _jsonSerializer;

        /// <summary>
        /// Private, so Instance is the only serializer, and its settings and reusable serializer
        /// are shared by all callers.
        /// </summary>
        private EventsSerializer()
        {
            this._settings = new EventsJsonSerializerSettings();
            // The string overloads use the settings directly. Reader-based calls reuse this
            // JsonSerializer, so it is not rebuilt on each event.
            this._jsonSerializer = JsonSerializer.CreateDefault(this._settings);
        }

        public string Serialize(IEvent @event) => JsonConvert.SerializeObject(@event, this._settings);

        public IEvent Deserialize(Type eventType, TextReader data)
        {
            // Disposing the JsonTextReader also closes the passed TextReader, because
            // Newtonsoft.Json's CloseInput defaults to true.
            using (var reader = new JsonTextReader(data))
            {
                return this.Deserialize(eventType, reader);
            }
        }

        /// <summary>
        /// The caller's JsonReader is not disposed here. A JSON null returns null, and a result
        /// that is not an IEvent throws InvalidCastException.
        /// </summary>
        public IEvent Deserialize(Type eventType, JsonReader reader) => (IEvent)this._jsonSerializer.Deserialize(reader, eventType);

        public IEvent Deserialize(Type eventType, string data) => (IEvent)JsonConvert.DeserializeObject(data, eventType, this._settings);
    }
}
