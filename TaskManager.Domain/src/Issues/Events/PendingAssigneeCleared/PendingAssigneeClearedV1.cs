/*
 * Domain event linking an issue with its requester, assignee and pending assignee, all set by the
 * public constructor and exposed as an issue event.
 */
using TaskManager.Common;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.Issues.Events.PendingAssigneeCleared;

[Obsolete]
public class PendingAssigneeClearedV1 :
    DomainEvent,
    IIssueEvent
{
    public Id<Issue> IssueId { get; protected set; }

    public Id<User> RequesterId { get; protected set; }

    public Id<User> AssigneeId { get; protected set; }

    public Id<User> PendingAssigneeId { get; protected set; }

    /// <summary>
    /// Arguments take the assignee before the pending assignee. The assignment order below is
    /// irrelevant, since each line sets its own property.
    /// </summary>
    public PendingAssigneeClearedV1(Id<Issue> issueId,
        Id<User> requesterId,
        Id<User> assigneeId,
        Id<User> pendingAssigneeId)
    {
        IssueId = issueId;
        RequesterId = requesterId;
        PendingAssigneeId = pendingAssigneeId;
        AssigneeId = assigneeId;
    }

    protected PendingAssigneeClearedV1()
    {
    }

    public Id<Issue> GetIssueId() => IssueId;
}
