/*
 * Thrown by RestoreStateFromEvents when applying an event fails; names the event and entity types.
 */
namespace TaskManager.EventSourcing
{
    public class UnknownEvent(IEventSourcedEntity entity, IEvent @event) : Exception(
        $"Unknown event {@event.GetType().FullName} for entity {entity.GetType().FullName}")
    {
    }
}
