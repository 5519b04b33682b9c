/*
 * Writes every event with TypeNameHandling.All and the EventsJsonConverters set, so each object
 * carries $type. The reusable serializer built from the same settings can therefore restore the
 * concrete type when no type is given. The reading overloads all use that one serializer, and
 * writing uses the settings object.
 */
namespace TaskManager.Infrastructure.Events
{
    using System;
    using System.IO;
    using EventSourcing;
    using EventsSourcing;
    using Newtonsoft.Json;

    /// <summary>
    /// Events serializer based on the TypeNameHandling mode of Newtonsoft.Json lib.
    ///
    /// It serializes the type name together with the event, so an event
    /// can be deserialized without knowing its type in advance.
    /// </summary>
    public class ObsoleteTypeNameHandlingBasedEventsSerializer : ISerializeEvent, IDeserializeEventWithObsoleteTypeNameHandling
    {
        public static readonly ObsoleteTypeNameHandlingBasedEventsSerializer Instance = new ObsoleteTypeNameHandlingBasedEventsSerializer();

        private readonly JsonSerializerSettings _settings;
        private readonly JsonSerializer _jsonSerializer;

        /// <summary>
        /// Private, so Instance is the only serializer; all callers share it and its settings.
        /// </summary>
        private ObsoleteTypeNameHandlingBasedEventsSerializer()
        {
            this._settings = new ObsoleteTypeNameHandlingEventsJsonSerializerSettings();
            this._jsonSerializer = JsonSerializer.CreateDefault(this._settings);
        }

        public string Serialize(IEvent domainEvent) => JsonConvert.SerializeObject(domainEvent, this._settings);

        public IEvent Deserialize(Type type, TextReader data)
        {
            // A null type switches to the untyped path, which depends entirely on $type in the
            // data.
            if (type == null)
            {
                return this.Deserialize(data);
            }

            // Disposing the JsonTextReader also closes the passed TextReader, because CloseInput
            // defaults to true.
            using (JsonReader reader = new JsonTextReader(data))
            {
                return (IEvent)this._jsonSerializer.Deserialize(reader, type);
            }
        }

        public IEvent Deserialize(TextReader data)
        {
            using (JsonReader reader = new JsonTextReader(data))
            {
                // The root $type selects the runtime type. JSON without one comes back as a
                // generic JSON object, and the cast then throws InvalidCastException.
                return (IEvent)this._jsonSerializer.Deserialize(reader);
            }
        }

        /// <summary>
        /// T is only the expected type. With TypeNameHandling.All, a $type in the data can still
        /// produce a derived type that is assignable to T.
        /// </summary>
        public T Deserialize<T>(string data) => (T)JsonConvert.DeserializeObject<T>(data, this._settings);
    }
}
