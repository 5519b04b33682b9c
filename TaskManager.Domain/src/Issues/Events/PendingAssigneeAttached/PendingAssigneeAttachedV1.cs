/*
 * Domain event linking an issue, a requester and a pending assignee. It is built either directly
 * or from an assignee-invitation event, whose common properties it copies, with an explicit event
 * id.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues.Events.IssueAssigneeInvitationAttached;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Issues.Events.PendingAssigneeAttached;

[Obsolete]
public class PendingAssigneeAttachedV1 :
    DomainEvent,
    IIssueEvent
{
    public Id<Issue> IssueId { get; protected set; }

    public Id<User> RequesterId { get; protected set; }

    public Id<User> PendingAssigneeId { get; protected set; }

    public PendingAssigneeAttachedV1(Id<Issue> issueId,
        Id<User> requesterId,
        Id<User> pendingAssigneeId)
    {
        IssueId = issueId;
        RequesterId = requesterId;
        PendingAssigneeId = pendingAssigneeId;
    }

    protected PendingAssigneeAttachedV1()
    {
    }

    /// <summary>
    /// The chained constructor sets the three ids first; the source event's common properties are
    /// copied afterwards.
    /// </summary>
    public PendingAssigneeAttachedV1(Id<Issue> issueId,
        Id<User> requesterId,
        Id<User> pendingAssigneeId,
        IssueAssigneeInvitationAttachedV1 sourceEvent,
        long eventId) :
        this(
            issueId: issueId,
            requesterId: requesterId,
            pendingAssigneeId: pendingAssigneeId)
    {
        CloneCommonProperties(sourceEvent);
        // This is set after cloning, so the passed id wins even if cloning also set EventId.
        EventId = eventId;
    }

    public Id<Issue> GetIssueId() => IssueId;
}
