/*
 * Delegation-reverted event carrying both AssigneeId and OldAssigneeId, the holders of the issue
 * after and before the revert. It implements IIssueEvent, IChangeRemoteIssueListAssignation and
 * IChangeIssueNotifications. The source-event constructor sets all five fields through the other
 * constructor, then passes that event to the inherited CloneCommonProperties.
 */
using TaskManager.Common;
using TaskManager.Domain.IssueListsAssignations.Events;
using TaskManager.Domain.IssueNotifications;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Issues.Events.IssueDelegationReverted;

public class IssueDelegationRevertedV2 : DomainEvent, IIssueEvent, IChangeRemoteIssueListAssignation,
    IChangeIssueNotifications
{
    public Id<Users.User> CollaboratorId { get; protected set; }
    public Id<Users.User> AssigneeId { get; protected set; }
    public Id<Users.User> OldAssigneeId { get; protected set; }
    public IssueState State { get; protected set; }
    public Id<Issue> IssueId { get; protected set; }

    protected IssueDelegationRevertedV2() { }

    /// <summary>
    /// assigneeId comes before oldAssigneeId. Both have the same type, so a call that swaps them
    /// still compiles.
    /// </summary>
    public IssueDelegationRevertedV2(Id<Issue> issueId, Id<Users.User> collaboratorId, Id<Users.User> assigneeId, Id<Users.User> oldAssigneeId, IssueState state)
    {
        IssueId = issueId;
        CollaboratorId = collaboratorId;
        AssigneeId = assigneeId;
        OldAssigneeId = oldAssigneeId;
        State = state;
    }

    public IssueDelegationRevertedV2(Id<Issue> issueId, Id<Users.User> collaboratorId, Id<Users.User> assigneeId, Id<Users.User> oldAssigneeId, IssueState state, IDomainEvent sourceEvent)
        : this(issueId, collaboratorId, assigneeId, oldAssigneeId, state)
    {
        CloneCommonProperties(sourceEvent);
    }

    public Id<Issue> GetIssueId() => IssueId;
}
