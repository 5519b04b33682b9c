/*
 * Two versions of the event recorded when an assignee invitation is detached from an issue. V1's
 * public constructor is marked obsolete; V2 drops AssigneeId and PendingAssigneeId and adds the
 * IChangeRemoteIssueListAssignation and IChangeIssueNotifications interfaces. V2 can be built from
 * a V1 instance, turning an old event into the new shape.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues.AssigneeInvitations;
using TaskManager.Domain.IssueListsAssignations.Events;
using TaskManager.Domain.IssueNotifications;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Issues.Events.IssueAssigneeInvitationDetached;

public class IssueAssigneeInvitationDetachedV1 : DomainEvent, IIssueEvent
{
    public Id<Issue> IssueId { get; protected set; }

    public Id<User> RequesterId { get; protected set; }

    public Id<User> AssigneeId { get; protected set; }

    public Id<IssueAssigneeInvitation> InvitationId { get; protected set; }

    public Id<User> PendingAssigneeId { get; protected set; }

    /// <summary>
    /// Only this constructor is marked obsolete, not the class, so the protected constructor and
    /// the properties stay usable without the attribute applying to them.
    /// </summary>
    [Obsolete("Use IssueAssigneeInvitationDetachedV2")]
    public IssueAssigneeInvitationDetachedV1(Id<Issue> issueId, Id<User> requesterId, Id<User> assigneeId,
        Id<User> pendingAssigneeId, Id<IssueAssigneeInvitation> invitationId)
    {
        IssueId = issueId;
        RequesterId = requesterId;
        AssigneeId = assigneeId;
        PendingAssigneeId = pendingAssigneeId;
        InvitationId = invitationId;
    }

    protected IssueAssigneeInvitationDetachedV1() { }

    public Id<Issue> GetIssueId()
    {
        return IssueId;
    }
}

public class IssueAssigneeInvitationDetachedV2
    : DomainEvent, IIssueEvent, IChangeRemoteIssueListAssignation, IChangeIssueNotifications
{
    public Id<Issue> IssueId { get; protected set; }

    public Id<User> RequesterId { get; protected set; }

    public Id<IssueAssigneeInvitation> InvitationId { get; protected set; }

    public IssueAssigneeInvitationDetachedV2(Id<Issue> issueId,
        Id<User> requesterId,
        Id<IssueAssigneeInvitation> invitationId)
    {
        IssueId = issueId;
        RequesterId = requesterId;
        InvitationId = invitationId;
    }

    protected IssueAssigneeInvitationDetachedV2() { }

    /// <summary>
    /// Converts a V1 event. The caller supplies the issue, requester and invitation ids; V1's
    /// AssigneeId and PendingAssigneeId are not carried over because V2 has no properties for them.
    /// After the chained constructor sets the fields, sourceEvent goes to CloneCommonProperties.
    /// </summary>
    public IssueAssigneeInvitationDetachedV2(Id<Issue> issueId,
        Id<User> requesterId,
        Id<IssueAssigneeInvitation> invitationId,
        IssueAssigneeInvitationDetachedV1 sourceEvent)
        : this(issueId, requesterId, invitationId)
    {
        CloneCommonProperties(sourceEvent);
    }

    public Id<Issue> GetIssueId()
    {
        return IssueId;
    }
}
