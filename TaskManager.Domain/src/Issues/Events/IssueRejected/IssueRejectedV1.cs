/*
 * Event data recording that a collaborator rejected an issue, with the issue's State carried
 * alongside. GetIssueId exposes IssueId through the IIssueEvent interface.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Issues.Events.IssueRejected;

public class IssueRejectedV1 : DomainEvent, IIssueEvent
{
    public Id<User> CollaboratorId { get; protected set; } = null!;

    public IssueState State { get; protected set; }

    public Id<Issue> IssueId { get; protected set; } = null!;

    protected IssueRejectedV1() { }

    public IssueRejectedV1(Id<Issue> issueId, Id<User> collaboratorId, IssueState state)
    {
        IssueId = issueId;
        CollaboratorId = collaboratorId;
        State = state;
    }

    /// <summary>
    /// Returns the stored IssueId, which is still null on an instance built with the protected
    /// constructor and never assigned.
    /// </summary>
    public Id<Issue> GetIssueId() => IssueId;
}
