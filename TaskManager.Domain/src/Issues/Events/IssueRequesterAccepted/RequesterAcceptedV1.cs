/*
 * Data-only domain event carrying an issue id and a collaborator id, flagged by its interfaces for
 * remote list assignation and notification handling.
 */
using TaskManager.Common;
using TaskManager.Domain.IssueListsAssignations.Events;
using TaskManager.Domain.IssueNotifications;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Issues.Events.IssueRequesterAccepted;

[Obsolete("Use RequesterSetV2")]
public class RequesterAcceptedV1 :
    DomainEvent,
    IIssueEvent,
    IChangeRemoteIssueListAssignation,
    IChangeIssueNotifications
{
    public Id<User> CollaboratorId { get; protected set; }

    public Id<Issue> IssueId { get; protected set; }

    /// <summary>
    /// The only constructor is protected, so values arrive through subclasses or reflection.
    /// </summary>
    protected RequesterAcceptedV1()
    {
    }

    public Id<Issue> GetIssueId() => IssueId;
}
