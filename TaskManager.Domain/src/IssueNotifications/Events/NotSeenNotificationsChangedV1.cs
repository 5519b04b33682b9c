/*
 * Records a change to the not-seen notifications of one issue's stream as additions plus removals.
 * Additions carry whole IssueNotification objects; removals carry only notification ids.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.IssueNotifications.Events;

public class NotSeenNotificationsChangedV1 : DomainEvent
{
    public Id<IssueNotifications> Id { get; private set; }
    public Id<Issue> IssueId { get; private set; }
    public IReadOnlyCollection<IssueNotification> NewNotifications { get; private set; }
    public IReadOnlyCollection<Id<IssueNotification>> RemovedNotifications { get; private set; }

    protected NotSeenNotificationsChangedV1()
    {
    }

    public NotSeenNotificationsChangedV1(
        Id<IssueNotifications> id,
        Id<Issue> issueId,
        IReadOnlyCollection<IssueNotification>? newNotifications = null,
        IReadOnlyCollection<Id<IssueNotification>>? removedNotifications = null)
    {
        Id = id;
        IssueId = issueId;
        // Both collections fall back to empty arrays and are never null, so handlers can iterate
        // them directly; passing only newNotifications yields an event with zero removals, and the
        // reverse.
        NewNotifications = newNotifications ?? Array.Empty<IssueNotification>();
        RemovedNotifications = removedNotifications ?? Array.Empty<Id<IssueNotification>>();
    }
}
