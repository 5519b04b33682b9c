/*
 * Event data for a resolved issue that adds the issue's State and a Maybe flag to the collaborator
 * and issue IDs. The constructor stores the flag as given and is marked obsolete, pointing to
 * IssueResolvedV4.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Issues.Events.IssueResolved;

public class IssueResolvedV2 : DomainEvent
{
    public Id<User> CollaboratorId { get; protected set; } = null!;

    public Id<Issue> IssueId { get; protected set; } = null!;

    public bool Maybe { get; protected set; }

    public IssueState State { get; protected set; }
    protected IssueResolvedV2() { }

    [Obsolete("Use IssueResolvedV4")]
    public IssueResolvedV2(Id<Issue> issueId, Id<User> collaboratorId, IssueState state, bool maybe)
    {
        IssueId = issueId;
        CollaboratorId = collaboratorId;
        State = state;
        Maybe = maybe;
    }
}
