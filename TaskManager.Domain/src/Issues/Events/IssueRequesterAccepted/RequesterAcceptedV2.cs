/*
 * Data-only domain event carrying issue, collaborator and assignee ids, flagged by its interfaces
 * for remote list assignation and notification handling.
 */
using TaskManager.Common;
using TaskManager.Domain.IssueListsAssignations.Events;
using TaskManager.Domain.IssueNotifications;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Issues.Events.IssueRequesterAccepted;

/// <summary>
/// The attribute has no message, so the compiler warning names no replacement type.
/// </summary>
[Obsolete]
public class RequesterAcceptedV2 :
    DomainEvent,
    IIssueEvent,
    IChangeRemoteIssueListAssignation,
    IChangeIssueNotifications
{
    public Id<User> CollaboratorId { get; protected set; }

    public Id<Issue> IssueId { get; protected set; }

    public Id<User> AssigneeId { get; protected set; }

    protected RequesterAcceptedV2()
    {
    }

    public Id<Issue> GetIssueId() => IssueId;
}
