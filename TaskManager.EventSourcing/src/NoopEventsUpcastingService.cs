/*
 * Upcaster that changes nothing: both overloads return the given collection itself, ignoring the
 * version, for entities whose stored events need no rewriting.
 */
namespace TaskManager.EventSourcing
{
    public class NoopEventsUpcastingService<TEntity> : IUpcastEvents<TEntity>
        where TEntity : IEventSourcedEntity
    {
        public IReadOnlyCollection<IEvent> Upcast(
            IReadOnlyCollection<IEvent> events)
        {
            return events;
        }

        public IReadOnlyCollection<IEvent> Upcast(
            IReadOnlyCollection<IEvent> events,
            int version)
        {
            return events;
        }
    }
}
