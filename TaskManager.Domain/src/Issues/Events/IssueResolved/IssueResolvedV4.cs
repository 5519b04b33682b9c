/*
 * Event data recording that a collaborator resolved an issue at ResolvedAt, the resulting State,
 * and whether the due date is to be removed. The five-argument constructor assigns the fields. The
 * six-argument one chains to it and then calls CloneCommonProperties with a source event.
 * GetIssueId serves IIssueEvent.
 */
using TaskManager.Common;
using TaskManager.Domain.IssueListsAssignations.Events;
using TaskManager.Domain.IssueNotifications;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Issues.Events.IssueResolved;

public class IssueResolvedV4 : DomainEvent, IIssueEvent, IChangeRemoteIssueListAssignation, IChangeIssueNotifications
{
    public Id<User> CollaboratorId { get; protected set; } = null!;

    public Id<Issue> IssueId { get; protected set; } = null!;

    /// <summary>
    /// Set only from the constructor argument; nothing in this type clears a due date itself.
    /// </summary>
    public bool RemoveDueDate { get; protected set; }

    public IssueState State { get; protected set; }

    public DateTime ResolvedAt { get; protected set; }

    protected IssueResolvedV4() { }

    public IssueResolvedV4(Id<Issue> issueId, Id<User> collaboratorId, IssueState state, bool removeDueDate, DateTime resolvedAt)
    {
        IssueId = issueId;
        CollaboratorId = collaboratorId;
        State = state;
        RemoveDueDate = removeDueDate;
        ResolvedAt = resolvedAt;
    }

    public IssueResolvedV4(Id<Issue> issueId, Id<User> collaboratorId, IssueState state, bool removeDueDate,
        DateTime resolvedAt, IDomainEvent sourceEvent) : this(issueId, collaboratorId, state, removeDueDate, resolvedAt)
    {
        CloneCommonProperties(sourceEvent);
    }

    public Id<Issue> GetIssueId() => IssueId;
}
