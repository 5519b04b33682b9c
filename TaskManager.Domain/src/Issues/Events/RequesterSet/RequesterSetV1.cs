/*
 * Data-only domain event holding issue, collaborator, previous requester and new requester ids,
 * flagged for remote list assignation and notification handling.
 */
using TaskManager.Common;
using TaskManager.Domain.IssueListsAssignations.Events;
using TaskManager.Domain.IssueNotifications;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Issues.Events.RequesterSet;

/// <summary>
/// The attribute message points callers to RequesterSetV2.
/// </summary>
[Obsolete("Use RequesterSetV2")]
public class RequesterSetV1 :
    DomainEvent,
    IIssueEvent,
    IChangeRemoteIssueListAssignation,
    IChangeIssueNotifications
{
    public Id<User> CollaboratorId { get; protected set; }

    public Id<User> PreviousRequesterUserId { get; protected set; }

    public Id<User> NewRequesterUserId { get; protected set; }

    public Id<Issue> IssueId { get; protected set; }

    /// <summary>
    /// The only constructor is protected, so values arrive through subclasses or reflection.
    /// </summary>
    protected RequesterSetV1()
    {
    }

    public Id<Issue> GetIssueId() => IssueId;
}
