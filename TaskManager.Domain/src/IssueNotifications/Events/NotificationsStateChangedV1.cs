/*
 * Records moving a set of notifications in one issue's stream, each given only by id, to a single
 * shared TargetState.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.IssueNotifications.Events;

public class NotificationsStateChangedV1 : DomainEvent
{
    public Id<IssueNotifications> Id { get; private set; }
    public Id<Issue> IssueId { get; private set; }
    public IReadOnlyCollection<Id<IssueNotification>> NotificationsIds { get; private set; }
    public IssueNotificationState TargetState { get; private set; }

    protected NotificationsStateChangedV1()
    {
    }

    public NotificationsStateChangedV1(
        Id<IssueNotifications> id,
        Id<Issue> issueId,
        IReadOnlyCollection<Id<IssueNotification>> notificationsIds,
        IssueNotificationState targetState)
    {
        Id = id;
        IssueId = issueId;
        // Stored as passed with no null-to-empty fallback, unlike the changed events, so callers
        // must supply a collection; an empty one names no notification.
        NotificationsIds = notificationsIds;
        TargetState = targetState;
    }
}
