/*
 * Event data naming the collaborator who resolved an issue. Its public constructor is obsolete and
 * points to IssueResolvedV4, which also records state, due-date removal and resolution time.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Issues.Events.IssueResolved;

public class IssueResolvedV1 : DomainEvent
{
    public Id<User> CollaboratorId { get; protected set; } = null!;

    public Id<Issue> IssueId { get; protected set; } = null!;

    protected IssueResolvedV1() { }

    [Obsolete("Use IssueResolvedV4")]
    public IssueResolvedV1(Id<Issue> issueId, Id<User> collaboratorId)
    {
        IssueId = issueId;
        CollaboratorId = collaboratorId;
    }
}
