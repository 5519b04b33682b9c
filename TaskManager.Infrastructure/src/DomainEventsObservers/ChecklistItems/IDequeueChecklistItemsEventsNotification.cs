/*
 * Follows the Try pattern: it returns a bool and gives the dequeued IEvent through an out
 * parameter.
 */
using TaskManager.EventSourcing;

namespace TaskManager.Infrastructure.DomainEventsObservers.ChecklistItems;

public interface IDequeueChecklistItemsEventsNotification
{
    bool TryDequeue(out IEvent domainEvent);
}
