/*
 * In-memory first-in, first-out buffer of domain events, exposed through separate enqueue and
 * dequeue interfaces.
 */
using TaskManager.EventSourcing;

namespace TaskManager.Infrastructure.DomainEventsObservers.ChecklistItems;

public class ChecklistItemsEventsNotificationQueue
    : IEnqueueChecklistItemsEventsNotification,
      IDequeueChecklistItemsEventsNotification
{
    private readonly Queue<IEvent> _queue = new();

    public void Enqueue(IEvent @event)
    {
        _queue.Enqueue(@event);
    }

    /// <summary>
    /// When the queue is empty this returns false with a null event instead of throwing.
    /// </summary>
    public bool TryDequeue(out IEvent? domainEvent)
    {
        domainEvent = null;
        if (_queue.Count == 0) return false;

        domainEvent = _queue.Dequeue();
        return true;
    }
}
