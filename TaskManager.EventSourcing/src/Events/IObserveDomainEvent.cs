/*
 * Observers apply or roll back single events, then run ApplyBatch and AcceptChanges.
 */
namespace TaskManager.EventSourcing.Events
{
    public interface IObserveDomainEvent
    {
        void Apply(IEvent @event, EventOrigin origin);

        void Rollback(IEvent @event);

        void ApplyBatch();

        void AcceptChanges();
    }
}
