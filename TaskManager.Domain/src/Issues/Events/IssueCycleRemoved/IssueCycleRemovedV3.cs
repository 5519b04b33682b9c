/*
 * Current cycle-removed event. It records the collaborator, issue and cycle ids plus the issue
 * state before and after the removal, and implements IIssueEvent and IChangeIssueNotifications.
 * Its source-event constructor chains to the five-argument one, so every field is set before the
 * source event goes to the inherited CloneCommonProperties.
 */
using TaskManager.Common;
using TaskManager.Domain.Cycles;
using TaskManager.Domain.IssueNotifications;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Issues.Events.IssueCycleRemoved;

public class IssueCycleRemovedV3 : DomainEvent, IIssueEvent, IChangeIssueNotifications
{
    public Id<Users.User> CollaboratorUserId { get; protected set; }

    public Id<Issue> IssueId { get; protected set; }

    public Id<Cycle> CycleId { get; protected set; }

    /// <summary>
    /// Set together with NewState, so both ends of the state change travel with the event.
    /// </summary>
    public IssueState PreviousState { get; protected set; }

    public IssueState NewState { get; protected set; }

    protected IssueCycleRemovedV3()
    {
    }

    public IssueCycleRemovedV3(
        Id<Users.User> collaboratorUserId,
        Id<Issue> issueId,
        Id<Cycle> cycleId,
        IssueState previousState,
        IssueState newState
    )
    {
        CollaboratorUserId = collaboratorUserId;
        IssueId = issueId;
        CycleId = cycleId;
        PreviousState = previousState;
        NewState = newState;
    }

    public IssueCycleRemovedV3(
        Id<Users.User> collaboratorUserId,
        Id<Issue> issueId,
        Id<Cycle> cycleId,
        IssueState previousState,
        IssueState newState,
        IDomainEvent sourceEvent
    ) : this(collaboratorUserId, issueId, cycleId, previousState, newState)
    {
        CloneCommonProperties(sourceEvent);
    }

    public Id<Issue> GetIssueId() => IssueId;
}
