/*
 * Two versions of the event recorded when an assignee accepts an invitation on an issue. V1
 * carries the issue, requester, assignee and invitation ids, and its full public constructor is
 * marked obsolete. V2 adds AcceptorId and implements IChangeRemoteIssueListAssignation and
 * IChangeIssueNotifications. V2 also has a constructor that takes another event and passes it to
 * CloneCommonProperties once its own fields are set.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues.AssigneeInvitations;
using TaskManager.Domain.IssueListsAssignations.Events;
using TaskManager.Domain.IssueNotifications;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Issues.Events.IssueAssigneeSet;

public class IssueAssigneeAcceptedV1 : DomainEvent, IIssueEvent
{
    public Id<Issue> IssueId { get; protected set; }

    public Id<User> RequesterId { get; protected set; }

    public Id<User> AssigneeId { get; protected set; }

    public Id<IssueAssigneeInvitation> InvitationId { get; protected set; }

    protected IssueAssigneeAcceptedV1()
    {
    }

    [Obsolete("Use IssueAssigneeAcceptedV2 instead")]
    public IssueAssigneeAcceptedV1(Id<Issue> issueId, Id<User> requesterId, Id<User> assigneeId,
        Id<IssueAssigneeInvitation> invitationId)
    {
        IssueId = issueId;
        RequesterId = requesterId;
        AssigneeId = assigneeId;
        InvitationId = invitationId;
    }

    /// <summary>
    /// Sets only InvitationId; IssueId, RequesterId and AssigneeId keep their default values unless
    /// a subclass constructor assigns them through the protected setters.
    /// </summary>
    protected IssueAssigneeAcceptedV1(Id<IssueAssigneeInvitation> invitationId)
    {
        InvitationId = invitationId;
    }

    public Id<Issue> GetIssueId()
    {
        return IssueId;
    }
}

public class IssueAssigneeAcceptedV2
    : DomainEvent, IIssueEvent, IChangeRemoteIssueListAssignation, IChangeIssueNotifications
{
    public Id<Issue> IssueId { get; protected set; }

    public Id<User> AcceptorId { get; protected set; }

    public Id<User> RequesterId { get; protected set; }

    public Id<User> AssigneeId { get; protected set; }

    public Id<IssueAssigneeInvitation> InvitationId { get; protected set; }

    public IssueAssigneeAcceptedV2(Id<Issue> issueId,
        Id<User> acceptorId,
        Id<User> requesterId,
        Id<User> assigneeId,
        Id<IssueAssigneeInvitation> invitationId)
    {
        // AcceptorId is stored separately from AssigneeId, so the accepting user and the assigned
        // user are both kept exactly as passed.
        AcceptorId = acceptorId;
        IssueId = issueId;
        RequesterId = requesterId;
        AssigneeId = assigneeId;
        InvitationId = invitationId;
    }

    public IssueAssigneeAcceptedV2(Id<Issue> issueId,
        Id<User> acceptorId,
        Id<User> requesterId,
        Id<User> assigneeId,
        Id<IssueAssigneeInvitation> invitationId,
        IDomainEvent domainEvent)
        : this(issueId, acceptorId, requesterId, assigneeId, invitationId)
    {
        CloneCommonProperties(domainEvent);
    }

    protected IssueAssigneeAcceptedV2() { }

    public Id<Issue> GetIssueId()
    {
        return IssueId;
    }
}
