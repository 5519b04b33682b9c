/*
 * Obsolete event recording that the change identified by ChangeId was processed for a
 * notifications aggregate. It has no public constructor, and V2 supersedes it.
 */
using System;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;
using TaskManager.Common;

namespace TaskManager.Domain.IssueNotifications.Events;

[Obsolete("Use IssueNotificationsChangingEventProcessedV2 instead")]
public class IssueNotificationsChangingEventProcessedV1 : DomainEvent
{
    public new Id<IssueNotifications> Id { get; protected set; }
    public string ChangeId { get; protected set; }

    protected IssueNotificationsChangingEventProcessedV1() { }
}
