/*
 * An event recording that a collaborator accepted an issue, together with the issue's resulting
 * IssueState. It implements IIssueEvent, and GetIssueId returns IssueId.
 */
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;
using TaskManager.Common;

namespace TaskManager.Domain.Issues.Events.IssueAccepted;

public class IssueAcceptedV1 : DomainEvent, IIssueEvent
{
    public Id<User> CollaboratorId { get; protected set; }
    public IssueState State { get; protected set; }
    public Id<Issue> IssueId { get; protected set; }

    protected IssueAcceptedV1() { }
    
    /// <summary>
    /// Only this constructor is marked Obsolete, not the class or its properties. Building a new
    /// event warns, but reading the properties of existing instances does not.
    /// </summary>
    [Obsolete("Use IssueAssigneeInvitationAcceptedV1")]
    public IssueAcceptedV1(Id<Issue> issueId, Id<User> collaboratorId, IssueState state)
    {
        IssueId = issueId;
        CollaboratorId = collaboratorId;
        State = state;
    }

    public Id<Issue> GetIssueId() => IssueId;
}
