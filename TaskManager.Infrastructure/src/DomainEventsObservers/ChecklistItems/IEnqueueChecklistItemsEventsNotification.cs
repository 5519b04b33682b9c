/*
 * Enqueues one IEvent. It is the counterpart of the checklist item dequeue interface.
 */
using TaskManager.EventSourcing;

namespace TaskManager.Infrastructure.DomainEventsObservers.ChecklistItems;

public interface IEnqueueChecklistItemsEventsNotification
{
    void Enqueue(IEvent @event);
}
