/*
 * Records that a change, identified by ChangeId, has been processed for a notifications aggregate.
 */
using TaskManager.Common;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.IssueNotifications.Events;

public class IssueNotificationsChangingEventProcessedV2 : DomainEvent
{
    public new Id<IssueNotifications> Id { get; protected set; }
    public string ChangeId { get; protected set; }
    protected IssueNotificationsChangingEventProcessedV2() { }

    public IssueNotificationsChangingEventProcessedV2(Id<IssueNotifications> id, string changeId)
    {
        Id = id;
        ChangeId = changeId;
    }

    /// <summary>
    /// Chains to the two-argument constructor, then copies the common DomainEvent properties from
    /// the triggering event.
    /// </summary>
    public IssueNotificationsChangingEventProcessedV2(Id<IssueNotifications> id, string changeId, DomainEvent @event)
        : this(id, changeId)
    {
        CloneCommonProperties(@event);
    }
}
