/*
 * Cycle-set event that adds an optional DueDate to the collaborator, issue and cycle ids, the next
 * occurrence and the optional new state. It implements IIssueEvent, IChangeIssueNotifications and
 * IChangeRemoteIssueListAssignation. The source-event constructor fills every field through the
 * six-argument one before passing that event to the inherited CloneCommonProperties.
 */
using TaskManager.Common;
using TaskManager.Domain.Cycles;
using TaskManager.Domain.IssueNotifications;
using TaskManager.Domain.IssueListsAssignations.Events;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Issues.Events.IssueCycleSet;

public class IssueCycleSetV2 : DomainEvent, IIssueEvent, IChangeIssueNotifications, IChangeRemoteIssueListAssignation
{
    public Id<Users.User> CollaboratorUserId { get; protected set; }

    public Id<Issue> IssueId { get; protected set; }

    public Id<Cycle> CycleId { get; protected set; }

    public IssueState? NewState { get; protected set; }

    public CycleOccurence NextOccurence { get; protected set; }

    /// <summary>
    /// Unlike the other properties, its setter is public, so any code can change the due date after
    /// the event is built.
    /// </summary>
    public DateTime? DueDate { get; set; }

    protected IssueCycleSetV2()
    {
    }

    /// <summary>
    /// Here newState and dueDate have no defaults, so callers must pass null explicitly when there
    /// is nothing to set.
    /// </summary>
    public IssueCycleSetV2(
        Id<Users.User> collaboratorUserId,
        Id<Issue> issueId,
        Id<Cycle> cycleId,
        CycleOccurence nextOccurence,
        IssueState? newState,
        DateTime? dueDate
    )
    {
        CollaboratorUserId = collaboratorUserId;
        IssueId = issueId;
        CycleId = cycleId;
        NextOccurence = nextOccurence;
        NewState = newState;
        DueDate = dueDate;
    }

    public IssueCycleSetV2(
        Id<Users.User> collaboratorUserId,
        Id<Issue> issueId,
        Id<Cycle> cycleId,
        CycleOccurence nextOccurence,
        IssueState? newState,
        DateTime? dueDate,
        IDomainEvent sourceEvent
    ) : this(collaboratorUserId, issueId, cycleId, nextOccurence, newState, dueDate)
    {
        CloneCommonProperties(sourceEvent);
    }

    public Id<Issue> GetIssueId() => IssueId;
}
