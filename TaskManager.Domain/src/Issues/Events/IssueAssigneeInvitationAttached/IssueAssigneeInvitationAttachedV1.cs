/*
 * Four versions of the event raised when an assignee invitation is attached to an issue; V1 to V3
 * are marked obsolete in favour of V4. Each exposes its issue through GetIssueId for IIssueEvent,
 * and V2 onward also implement IChangeRemoteIssueListAssignation and IChangeIssueNotifications.
 * The versions differ only in fields: V1 has AssigneeId, V2 drops it, V3 adds State, and V4 adds
 * InviterUserId. Only V4 has public constructors.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues.AssigneeInvitations;
using TaskManager.Domain.IssueListsAssignations.Events;
using TaskManager.Domain.IssueNotifications;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Issues.Events.IssueAssigneeInvitationAttached;

/// <summary>
/// With only a protected constructor and protected setters, instances of this class can be built
/// only by subclasses or reflection; other code can only read them.
/// </summary>
[Obsolete("Use IssueAssigneeInvitationAttachedV4")]
public class IssueAssigneeInvitationAttachedV1 : DomainEvent, IIssueEvent
{
    public Id<Issue> IssueId { get; protected set; }

    public Id<User> RequesterId { get; protected set; }

    public Id<User> AssigneeId { get; protected set; }

    public Id<IssueAssigneeInvitation> InvitationId { get; protected set; }

    protected IssueAssigneeInvitationAttachedV1()
    {
    }

    public Id<Issue> GetIssueId()
    {
        return IssueId;
    }
}

[Obsolete("Use IssueAssigneeInvitationAttachedV4")]
public class IssueAssigneeInvitationAttachedV2
    : DomainEvent, IIssueEvent, IChangeRemoteIssueListAssignation, IChangeIssueNotifications
{
    public Id<Issue> IssueId { get; protected set; }

    public Id<User> RequesterId { get; protected set; }

    public Id<IssueAssigneeInvitation> InvitationId { get; protected set; }

    protected IssueAssigneeInvitationAttachedV2() { }

    public Id<Issue> GetIssueId()
    {
        return IssueId;
    }
}

[Obsolete("Use IssueAssigneeInvitationAttachedV4")]
public class IssueAssigneeInvitationAttachedV3
    : DomainEvent, IIssueEvent, IChangeRemoteIssueListAssignation, IChangeIssueNotifications
{
    public Id<Issue> IssueId { get; protected set; }

    public Id<User> RequesterId { get; protected set; }

    public Id<IssueAssigneeInvitation> InvitationId { get; protected set; }

    public IssueState State { get; protected set; }

    protected IssueAssigneeInvitationAttachedV3()
    {
    }

    public Id<Issue> GetIssueId()
    {
        return IssueId;
    }
}

public class IssueAssigneeInvitationAttachedV4
    : DomainEvent, IIssueEvent, IChangeRemoteIssueListAssignation, IChangeIssueNotifications
{
    public Id<Issue> IssueId { get; protected set; }

    public Id<User> RequesterId { get; protected set; }

    public Id<User> InviterUserId { get; protected set; }

    public Id<IssueAssigneeInvitation> InvitationId { get; protected set; }

    public IssueState State { get; protected set; }

    /// <summary>
    /// Assigns the five values directly with no checks; InviterUserId is kept apart from
    /// RequesterId, so both users are recorded.
    /// </summary>
    public IssueAssigneeInvitationAttachedV4(Id<Issue> issueId, Id<User> requesterId, Id<User> inviterUserId,
        Id<IssueAssigneeInvitation> invitationId, IssueState state)
    {
        IssueId = issueId;
        RequesterId = requesterId;
        InvitationId = invitationId;
        InviterUserId = inviterUserId;
        State = state;
    }
    /// <summary>
    /// Runs the five-argument constructor first, then hands sourceEvent to the inherited
    /// CloneCommonProperties, so the issue fields are already set when that call runs.
    /// </summary>
    public IssueAssigneeInvitationAttachedV4(Id<Issue> issueId, Id<User> requesterId, Id<User> inviterUserId,
        Id<IssueAssigneeInvitation> invitationId, IssueState state, IDomainEvent sourceEvent)
        : this(issueId, requesterId, inviterUserId, invitationId, state)
    {
        CloneCommonProperties(sourceEvent);
    }
    protected IssueAssigneeInvitationAttachedV4()
    {
    }

    public Id<Issue> GetIssueId()
    {
        return IssueId;
    }
}
