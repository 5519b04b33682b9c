/*
 * Produces the next event id, as a long, for the given event.
 */
namespace TaskManager.EventSourcing
{
    public interface IGenerateNextEventId
    {
        long GetNextId(IEvent @event);
    }
}
