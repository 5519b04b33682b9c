/*
 * Records a change to an issue's notifications in a stream as added IssueNotification objects plus
 * removed ones given by id. It mirrors the not-seen variant, but the removal list is named
 * RemovedNotificationsIds.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.IssueNotifications.Events;

public class NotificationsChangedV1 : DomainEvent
{
    public Id<IssueNotifications> Id { get; private set; }
    public Id<Issue> IssueId { get; private set; }
    public IReadOnlyCollection<IssueNotification> NewNotifications { get; private set; }
    public IReadOnlyCollection<Id<IssueNotification>> RemovedNotificationsIds { get; private set; }

    protected NotificationsChangedV1()
    {
    }

    public NotificationsChangedV1(
        Id<IssueNotifications> id,
        Id<Issue> issueId,
        IReadOnlyCollection<IssueNotification>? newNotifications = null,
        IReadOnlyCollection<Id<IssueNotification>>? removedNotificationsIds = null)
    {
        Id = id;
        IssueId = issueId;
        // Null arguments become empty arrays, so new NotificationsChangedV1(id, issueId) yields
        // zero additions and zero removals rather than null collections.
        NewNotifications = newNotifications ?? Array.Empty<IssueNotification>();
        RemovedNotificationsIds = removedNotificationsIds ?? Array.Empty<Id<IssueNotification>>();
    }
}
