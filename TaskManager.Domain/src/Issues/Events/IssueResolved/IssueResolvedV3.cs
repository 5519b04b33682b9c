/*
 * Event data for a resolved issue with the collaborator, State, Maybe flag and ResolvedAt time. It
 * takes part in IIssueEvent through GetIssueId and is tagged for remote list assignation.
 */
using TaskManager.Common;
using TaskManager.Domain.IssueListsAssignations.Events;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Issues.Events.IssueResolved;

public class IssueResolvedV3 : DomainEvent, IIssueEvent, IChangeRemoteIssueListAssignation
{
    public Id<User> CollaboratorId { get; protected set; } = null!;

    public Id<Issue> IssueId { get; protected set; } = null!;

    public bool Maybe { get; protected set; }

    public IssueState State { get; protected set; }

    public DateTime ResolvedAt { get; protected set; }

    protected IssueResolvedV3() { }

    /// <summary>
    /// The Obsolete attribute points to IssueResolvedV4, which has RemoveDueDate in place of Maybe
    /// and adds a constructor taking a source event.
    /// </summary>
    [Obsolete("Use IssueResolvedV4")]
    public IssueResolvedV3(Id<Issue> issueId, Id<User> collaboratorId, IssueState state, bool maybe, DateTime resolvedAt)
    {
        IssueId = issueId;
        CollaboratorId = collaboratorId;
        State = state;
        Maybe = maybe;
        ResolvedAt = resolvedAt;
    }

    public Id<Issue> GetIssueId() => IssueId;
}
