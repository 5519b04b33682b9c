/*
 * Domain event holding an issue id and a collaborator id. Its interfaces flag it as an issue event
 * and for remote list assignation handling, but not for notifications.
 */
using TaskManager.Common;
using TaskManager.Domain.IssueListsAssignations.Events;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Issues.Events.RequesterRejectionConfirmed;

[Obsolete]
public class RequesterRejectionConfirmedV1 :
    DomainEvent,
    IChangeRemoteIssueListAssignation,
    IIssueEvent
{
    public Id<User> CollaboratorId { get; protected set; }

    public Id<Issue> IssueId { get; protected set; }

    /// <summary>
    /// Parameterless form for subclasses or reflection; the ids stay at their defaults.
    /// </summary>
    protected RequesterRejectionConfirmedV1()
    {
    }

    public RequesterRejectionConfirmedV1(
        Id<Issue> issueId,
        Id<User> collaboratorId)
    {
        IssueId = issueId;
        CollaboratorId = collaboratorId;
    }

    public Id<Issue> GetIssueId() => IssueId;
}
