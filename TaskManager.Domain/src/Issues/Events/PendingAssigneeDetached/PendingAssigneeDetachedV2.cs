/*
 * Domain event linking an issue with requester, assignee and pending assignee ids. Its only public
 * constructor derives it from another domain event, copying common properties and setting an
 * explicit event id.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Issues.Events.PendingAssigneeDetached;

[Obsolete]
public class PendingAssigneeDetachedV2 :
    DomainEvent,
    IIssueEvent
{
    public Id<Issue> IssueId { get; protected set; }

    public Id<User> RequesterId { get; protected set; }

    public Id<User> AssigneeId { get; protected set; }

    public Id<User> PendingAssigneeId { get; protected set; }

    /// <summary>
    /// This constructor is protected, so outside code must use the public one that takes a source
    /// event; this one only fills the four ids.
    /// </summary>
    protected PendingAssigneeDetachedV2(Id<Issue> issueId,
        Id<User> requesterId,
        Id<User> assigneeId,
        Id<User> pendingAssigneeId)
    {
        IssueId = issueId;
        RequesterId = requesterId;
        PendingAssigneeId = pendingAssigneeId;
        AssigneeId = assigneeId;
    }

    protected PendingAssigneeDetachedV2()
    {
    }

    public PendingAssigneeDetachedV2(Id<Issue> issueId,
        Id<User> requesterId,
        Id<User> assigneeId,
        Id<User> pendingAssigneeId,
        IDomainEvent sourceEvent,
        long eventId) :
        this(
            issueId: issueId,
            requesterId: requesterId,
            assigneeId: assigneeId,
            pendingAssigneeId: pendingAssigneeId)
    {
        CloneCommonProperties(sourceEvent);
        // This is set after cloning, so the passed id wins even if cloning also set EventId.
        EventId = eventId;
    }

    public Id<Issue> GetIssueId() => IssueId;
}
