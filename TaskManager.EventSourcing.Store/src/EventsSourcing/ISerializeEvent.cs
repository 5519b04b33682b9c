/*
 * Turns an event into its string form.
 */
using TaskManager.EventSourcing;

namespace TaskManager.EventsSourcing;

public interface ISerializeEvent
{
	string Serialize(IEvent @event);
}
