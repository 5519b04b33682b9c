/*
 * Records a clearing of not-seen notifications for one issue's stream. It carries only the stream
 * and issue ids, so the event names no individual notification.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.IssueNotifications.Events;

public class NotSeenNotificationsClearedV1 : DomainEvent
{
    public Id<IssueNotifications> Id { get; private set; }
    public Id<Issue> IssueId { get; private set; }

    protected NotSeenNotificationsClearedV1()
    {
    }

    public NotSeenNotificationsClearedV1(Id<IssueNotifications> id, Id<Issue> issueId)
    {
        Id = id;
        IssueId = issueId;
    }
}
