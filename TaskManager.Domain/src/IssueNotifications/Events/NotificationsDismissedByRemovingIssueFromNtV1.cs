/*
 * Carries an issue id and the full dismissed IssueNotification objects, not just their ids. There
 * is no stream id, and the collection is stored exactly as passed, with no null-to-empty fallback.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.IssueNotifications.Events;

public class NotificationsDismissedByRemovingIssueFromNtV1 : DomainEvent
{
    public IReadOnlyCollection<IssueNotification> Notifications { get; private set; }
    public Id<Issue> IssueId { get; private set; }

    protected NotificationsDismissedByRemovingIssueFromNtV1()
    {
    }

    public NotificationsDismissedByRemovingIssueFromNtV1(
        Id<Issue> issueId,
        IReadOnlyCollection<IssueNotification> notifications)
    {
        IssueId = issueId;
        Notifications = notifications;
    }
}
