/*
 * Asynchronous notifications for checklist item creation, checking, unchecking, title change and
 * deletion, each taking one ChecklistItem. Sort order changes take an array, so several items are
 * reported in one call.
 */
using TaskManager.Domain.Issues;

namespace TaskManager.Infrastructure.DomainEventsObservers.ChecklistItems;

public interface IChecklistItemsNotifications
{
    Task ItemCreated(ChecklistItem checklistItem);

    Task ItemChecked(ChecklistItem checklistItem);

    Task ItemUnchecked(ChecklistItem checklistItem);

    Task ItemTitleChanged(ChecklistItem checklistItem);

    Task ItemDeleted(ChecklistItem checklistItem);

    Task ItemSortOrderChanged(ChecklistItem[] checklistItem);
}
