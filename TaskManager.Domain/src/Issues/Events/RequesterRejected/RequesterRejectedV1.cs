/*
 * Domain event holding an issue id and a collaborator id. Its interfaces flag it as an issue event
 * and for notification handling, but not for remote list assignations.
 */
using TaskManager.Common;
using TaskManager.Domain.IssueNotifications;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Issues.Events.RequesterRejected;

[Obsolete]
public class RequesterRejectedV1 :
    DomainEvent,
    IIssueEvent,
    IChangeIssueNotifications
{
    public Id<User> CollaboratorId { get; protected set; }

    public Id<Issue> IssueId { get; protected set; }

    /// <summary>
    /// Parameterless form for subclasses or reflection.
    /// </summary>
    protected RequesterRejectedV1()
    {
    }

    public RequesterRejectedV1(
        Id<Issue> issueId,
        Id<User> collaboratorId)
    {
        IssueId = issueId;
        CollaboratorId = collaboratorId;
    }

    public Id<Issue> GetIssueId() => IssueId;
}
