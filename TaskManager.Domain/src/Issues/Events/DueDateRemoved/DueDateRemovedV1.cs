/*
 * An event recording that a collaborator removed an issue's due date. It carries only the issue id
 * and the collaborator id, and GetIssueId hands back the same IssueId value.
 */
using TaskManager.Domain.IssueNotifications;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;
using TaskManager.Common;

namespace TaskManager.Domain.Issues.Events.DueDateRemoved;

public class DueDateRemovedV1 : DomainEvent, IChangeIssueNotifications
{
    public Id<User> CollaboratorId { get; protected set; }
    public Id<Issue> IssueId { get; protected set; }

    /// <summary>
    /// Protected, so outside code builds the event through the two-id constructor below.
    /// </summary>
    protected DueDateRemovedV1() { }

    public DueDateRemovedV1(Id<Issue> issueId, Id<User> collaboratorId)
    {
        IssueId = issueId;
        CollaboratorId = collaboratorId;
    }

    public Id<Issue> GetIssueId() => IssueId;
}
