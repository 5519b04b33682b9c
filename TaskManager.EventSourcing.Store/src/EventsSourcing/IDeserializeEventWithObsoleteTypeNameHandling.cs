/*
 * Deserializes events by type from a reader, or any T from a string.
 */
using TaskManager.EventSourcing;

namespace TaskManager.EventsSourcing;

public interface IDeserializeEventWithObsoleteTypeNameHandling
{
	IEvent Deserialize(Type type, TextReader data);

	T Deserialize<T>(string data);
}
