/*
 * Data-only domain event linking an issue with requester, assignee and pending assignee ids,
 * exposed as an issue event.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Issues.Events.PendingAssigneeDetached;

[Obsolete]
public class PendingAssigneeDetachedV1 :
    DomainEvent,
    IIssueEvent
{
    public Id<Issue> IssueId { get; protected set; }

    public Id<User> RequesterId { get; protected set; }

    public Id<User> AssigneeId { get; protected set; }

    public Id<User> PendingAssigneeId { get; protected set; }

    /// <summary>
    /// The only constructor is protected, so values arrive through subclasses or reflection.
    /// </summary>
    protected PendingAssigneeDetachedV1()
    {
    }

    public Id<Issue> GetIssueId() => IssueId;
}
