/*
 * Domain event holding issue, collaborator, new requester and assignee ids, flagged for remote
 * list assignation and notification handling. It is built directly or from another domain event
 * whose common properties it copies.
 */
using TaskManager.Common;
using TaskManager.Domain.IssueListsAssignations.Events;
using TaskManager.Domain.IssueNotifications;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Issues.Events.RequesterInvited;

/// <summary>
/// The attribute has no message, so the compiler warning names no replacement type.
/// </summary>
[Obsolete]
public class RequesterInvitedV2 :
    DomainEvent,
    IIssueEvent,
    IChangeRemoteIssueListAssignation,
    IChangeIssueNotifications
{
    public Id<User> CollaboratorId { get; protected set; }

    public Id<User> NewRequesterId { get; protected set; }

    public Id<User> AssigneeId { get; protected set; }

    public Id<Issue> IssueId { get; protected set; }

    protected RequesterInvitedV2()
    {
    }

    public RequesterInvitedV2(Id<Issue> issueId,
        Id<User> collaboratorId,
        Id<User> newRequesterId,
        Id<User> assigneeId)
    {
        IssueId = issueId;
        CollaboratorId = collaboratorId;
        NewRequesterId = newRequesterId;
        AssigneeId = assigneeId;
    }

    /// <summary>
    /// This chains to the four-id constructor first, so the ids are set before
    /// CloneCommonProperties runs on the source event.
    /// </summary>
    public RequesterInvitedV2(Id<Issue> issueId,
        Id<User> collaboratorId,
        Id<User> newRequesterId,
        Id<User> assigneeId,
        IDomainEvent @event) : this(issueId, collaboratorId, newRequesterId, assigneeId)
    {
        CloneCommonProperties(@event);
    }

    public Id<Issue> GetIssueId() => IssueId;
}
