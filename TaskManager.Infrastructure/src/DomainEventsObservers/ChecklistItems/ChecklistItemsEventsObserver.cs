/*
 * Forwards one user's checklist item events, unchanged, into the checklist notification queue.
 * Each When overload takes one event type (created, checked, sort order set, title changed,
 * unchecked or deleted) and enqueues it, so the consumer sees them in the order the handlers run.
 */
using TaskManager.EventSourcing;
using TaskManager.Application;
using TaskManager.Domain.Issues.Checklists.Events;

namespace TaskManager.Infrastructure.DomainEventsObservers.ChecklistItems;

public class ChecklistItemsEventsObserver
    : UserDomainEventsObserver<ChecklistItemsEventsObserver>
{
    private readonly UserProfile _userProfile;
    private readonly IEnqueueChecklistItemsEventsNotification _eventsNotificationQueue;

    /// <summary>
    /// The queue arrives through its enqueue-only interface, so this observer can add events but
    /// cannot drain them.
    /// </summary>
    public ChecklistItemsEventsObserver(UserProfile userProfile, IEnqueueChecklistItemsEventsNotification eventsNotificationQueue)
        : base(userProfile)
    {
        _userProfile = userProfile;
        _eventsNotificationQueue = eventsNotificationQueue;
    }

    public void When(ChecklistItemCreatedV1 checklistItemCreated)
    {
        _eventsNotificationQueue.Enqueue(checklistItemCreated);
    }

    public void When(ChecklistItemCheckedV1 checklistItemChecked)
    {
        _eventsNotificationQueue.Enqueue(checklistItemChecked);
    }

    public void When(ChecklistItemSortOrderSetV1 sortOrderSet)
    {
        _eventsNotificationQueue.Enqueue(sortOrderSet);
    }

    public void When(ChecklistItemTitleChangedV1 checklistItemTitleChanged)
    {
        _eventsNotificationQueue.Enqueue(checklistItemTitleChanged);
    }

    public void When(ChecklistItemUncheckedV1 checklistItemUnchecked)
    {
        _eventsNotificationQueue.Enqueue(checklistItemUnchecked);
    }

    public void When(ChecklistItemDeletedV1 checklistItemDeleted)
    {
        _eventsNotificationQueue.Enqueue(checklistItemDeleted);
    }
}
