/*
 * Cycle-removed event that adds the issue's NewState to the collaborator, issue and cycle ids. It
 * implements IIssueEvent and IChangeIssueNotifications, although the class is marked obsolete in
 * favour of IssueCycleRemovedV3. The constructor taking a source event sets all four fields
 * through the other constructor, then hands that event to the inherited CloneCommonProperties.
 */
using TaskManager.Common;
using TaskManager.Domain.Cycles;
using TaskManager.Domain.IssueNotifications;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Issues.Events.IssueCycleRemoved;

[Obsolete("Use IssueCycleRemovedV3 instead")]
public class IssueCycleRemovedV2 : DomainEvent, IIssueEvent, IChangeIssueNotifications
{
    public Id<Users.User> CollaboratorUserId { get; protected set; }

    public Id<Issue> IssueId { get; protected set; }

    public Id<Cycle> CycleId { get; protected set; }

    public IssueState NewState { get; protected set; }

    protected IssueCycleRemovedV2()
    {
    }

    public IssueCycleRemovedV2(
        Id<Users.User> collaboratorUserId,
        Id<Issue> issueId,
        Id<Cycle> cycleId,
        IssueState newState
    )
    {
        CollaboratorUserId = collaboratorUserId;
        IssueId = issueId;
        CycleId = cycleId;
        NewState = newState;
    }

    public IssueCycleRemovedV2(
        Id<Users.User> collaboratorUserId,
        Id<Issue> issueId,
        Id<Cycle> cycleId,
        IssueState newState,
        IDomainEvent sourceEvent
    ) : this(collaboratorUserId, issueId, cycleId, newState)
    {
        CloneCommonProperties(sourceEvent);
    }

    /// <summary>
    /// Exposes IssueId as the event's issue id.
    /// </summary>
    public Id<Issue> GetIssueId() => IssueId;
}
