/*
 * Data-only domain event holding issue, collaborator and new requester ids, flagged for remote
 * list assignation and notification handling.
 */
using TaskManager.Common;
using TaskManager.Domain.IssueListsAssignations.Events;
using TaskManager.Domain.IssueNotifications;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Issues.Events.RequesterInvited;

[Obsolete("Use RequesterInvitedV2")]
public class RequesterInvitedV1 :
    DomainEvent,
    IIssueEvent,
    IChangeRemoteIssueListAssignation,
    IChangeIssueNotifications
{
    public Id<User> CollaboratorId { get; protected set; }

    public Id<User> NewRequesterId { get; protected set; }

    public Id<Issue> IssueId { get; protected set; }

    /// <summary>
    /// The only constructor is protected, so values arrive through subclasses or reflection.
    /// </summary>
    protected RequesterInvitedV1()
    {
    }

    public Id<Issue> GetIssueId() => IssueId;
}
