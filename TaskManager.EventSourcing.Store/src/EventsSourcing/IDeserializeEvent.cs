/*
 * Turns text from a reader or a string into an event of the given type.
 */
using TaskManager.EventSourcing;

namespace TaskManager.EventsSourcing;

public interface IDeserializeEvent
{
	IEvent Deserialize(Type eventType, TextReader data);

	IEvent Deserialize(Type eventType, string data);
}
