/*
 * Four obsolete auto-ping date events for issue pings. Each holds only data properties and a
 * protected parameterless constructor, so code outside the class and its subclasses cannot
 * construct them with new.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.IssuePings.Events;

[Obsolete("Left for backward compatibility")]
public class NextAssigneeAutoPingDateUpdatedV1 : DomainEvent
{
    public Id<IssuePings> Id { get; set; }
    public Id<Issue> IssueId { get; protected set; }
    /// <summary>
    /// Nullable, so an event may carry no next ping date.
    /// </summary>
    public DateTime? NextPingDate { get; protected set; }

    protected NextAssigneeAutoPingDateUpdatedV1() {}
}

[Obsolete("Left for backward compatibility")]
public class NextRequesterAutoPingDateRemovedV1 : DomainEvent
{
    public Id<IssuePings> Id { get; set; }
    public Id<Issue> IssueId { get; protected set; }

    protected NextRequesterAutoPingDateRemovedV1() {}
}

[Obsolete("Left for backward compatibility")]
public class NextOwnerAutoPingDateUpdatedV1 : DomainEvent
{
    public Id<IssuePings> Id { get; set; }
    public Id<Issue> IssueId { get; protected set; }
    public DateTime? NextPingDate { get; protected set; }

    protected NextOwnerAutoPingDateUpdatedV1() {}
}

[Obsolete("Left for backward compatibility")]
public class NextRequesterAutoPingDateUpdatedV1 : DomainEvent
{
    /// <summary>
    /// Unlike the other three events, this Id setter is protected.
    /// </summary>
    public Id<IssuePings> Id { get; protected set; }
    public Id<Issue> IssueId { get; protected set; }
    /// <summary>
    /// Named NextRequesterPingDate, not NextPingDate as in the assignee and owner events.
    /// </summary>
    public DateTime? NextRequesterPingDate { get; protected set; }

    protected NextRequesterAutoPingDateUpdatedV1() {}
}
