/*
 * Keeps one IssueOverdueView row per issue, written through a MaterializedViewProjectionWriter.
 * Creation and archive events initialize the row. State events map the domain state onto the
 * view's state, and due-date events set or clear the due date. Overdue events record which due
 * date went overdue, and deletion flags the row. Every write finds the row with the nested
 * specification on IssueId, and reverting creation or archival removes the row.
 */
using System.Linq.Expressions;
using TaskManager.Application;
using TaskManager.Common;
using TaskManager.Common.ReadModel;
using TaskManager.Domain;
using TaskManager.Domain.Cycles.Events.CycleRepetitionOccured;
using TaskManager.Domain.IssueOverdueObservers.Events;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Issues.Events.DueDateRemoved;
using TaskManager.Domain.Issues.Events.DueDateSet;
using TaskManager.Domain.Issues.Events.IssueAccepted;
using TaskManager.Domain.Issues.Events.IssueActivatedAfterDelay;
using TaskManager.Domain.Issues.Events.IssueArchived;
using TaskManager.Domain.Issues.Events.IssueAssigneeInvitationCancelled;
using TaskManager.Domain.Issues.Events.IssueCreated;
using TaskManager.Domain.Issues.Events.IssueCycleSet;
using TaskManager.Domain.Issues.Events.IssueDelegated;
using TaskManager.Domain.Issues.Events.IssueDelegationReverted;
using TaskManager.Domain.Issues.Events.IssueDeleted;
using TaskManager.Domain.Issues.Events.IssueMarkedAsActive;
using TaskManager.Domain.Issues.Events.IssueMovedToReview;
using TaskManager.Domain.Issues.Events.IssueRejected;
using TaskManager.Domain.Issues.Events.IssueReopened;
using TaskManager.Domain.Issues.Events.IssueRepeated;
using TaskManager.Domain.Issues.Events.IssueResolved;
using TaskManager.Domain.Issues.Events.IssueReviewDeclined;
using TaskManager.Domain.Issues.Events.IssueReviewWithdrawn;
using TaskManager.EventSourcing.Events;
using TaskManager.Infrastructure.Views;
using TaskManager.ReadModel.Issues.Views;
using IssueState = TaskManager.ReadModel.Issues.Views.IssueState;
using DomainState = TaskManager.Domain.Issues.IssueState;

namespace TaskManager.Infrastructure.DomainEventsObservers;

public class IssueOverdueEventsObserver : UserDomainEventsObserver<IssueOverdueEventsObserver>
{
    private readonly MaterializedViewProjectionWriter<IssueOverdueView> _writer;

    public IssueOverdueEventsObserver(MaterializedViewProjectionWriter<IssueOverdueView> writer,
        UserProfile userProfile)
        : base(userProfile)
    {
        _writer = writer;
    }

    public void When(DueDateSetV1 dueDateSet)
    {
        WhenDueDateChanged(dueDateSet.IssueId, dueDateSet.DueDate, dueDateSet);
    }

    public void When(DueDateRemovedV1 dueDateRemoved)
    {
        WhenDueDateChanged(dueDateRemoved.IssueId, null, dueDateRemoved);
    }

    public void When(IssueCycleSetV2 cycleSet)
    {
        WhenDueDateChanged(cycleSet.IssueId, cycleSet.DueDate, cycleSet);
    }

    public void When(CycleRepetitionOccuredV1 repetition)
    {
        WhenDueDateChanged(repetition.IssueId, repetition.DueDate, repetition);
    }

    public void When(CycleRepetitionOccuredV2 repetition)
    {
        WhenDueDateChanged(repetition.IssueId, repetition.DueDate, repetition);
    }

    /// <summary>
    /// Two separate updates with the same event: the state is written first, then the due date.
    /// </summary>
    public void When(IssueRepeatedV3 issueRepeated)
    {
        WhenIssueStateChanged(issueRepeated.IssueId, issueRepeated.TargetState, issueRepeated);
        WhenDueDateChanged(issueRepeated.IssueId, issueRepeated.DueDate, issueRepeated);
    }

    /// <summary>
    /// Finds a view by matching its IssueId to the value of the given issue id. Every Initialize,
    /// Update and Remove here uses it.
    /// </summary>
    private class IssueOverdueViewByViewId : EntityIdAsViewIdSpecification<Issue, IssueOverdueView>
    {
        public IssueOverdueViewByViewId(Id<Issue> entityId) : base(entityId)
        {
        }

        public override Expression<Func<IssueOverdueView, bool>> Expression =>
            view => view.IssueId == _entityId.Value;
    }

    /// <summary>
    /// The due date is captured in the closure, not read from the event, so one helper serves every
    /// event type. A null clears the view's date, as for DueDateRemovedV1 and a resolve that
    /// removes the due date.
    /// </summary>
    private void WhenDueDateChanged(Id<Issue> issueId, DateTime? dueDate, IDomainEvent domainEvent)
    {
        _writer.Update<IDomainEvent>(new IssueOverdueViewByViewId(issueId),
            (view, e) => { view.DueDate = dueDate; }, domainEvent);
    }

    /// <summary>
    /// Records the due date that went overdue. Example: an issue due on the 10th goes overdue, so
    /// LastOverdueDueDate is set to the 10th. A later due-date event changes DueDate but leaves
    /// this value alone.
    /// </summary>
    public void When(IssueOverdueV2 issueOverdue)
    {
        _writer.Update<IssueOverdueV2>(new IssueOverdueViewByViewId(issueOverdue.IssueId),
            (view, e) => { view.LastOverdueDueDate = e.DueDate; }, issueOverdue);
    }

    /// <summary>
    /// Unlike creation, archival also sets DueDate, converted with ToDateTime, and leaves it null
    /// when the event has no due date.
    /// </summary>
    public void When(IssueArchivedV5 issueArchived)
    {
        _writer.Initialize(new IssueOverdueViewByViewId(issueArchived.Id),
            (view, e) =>
            {
                view.IssueId = e.Id;
                view.IssueState = Map(e.CurrentState);
                view.DueDate = e.DueDate?.ToDateTime();
            }, issueArchived);
    }

    /// <summary>
    /// Removes the whole row rather than undoing single fields.
    /// </summary>
    public void Revert(IssueArchivedV5 issueArchived)
    {
        _writer.Remove(new IssueOverdueViewByViewId(issueArchived.Id), issueArchived);
    }

    /// <summary>
    /// Creation sets only the id and the state. DueDate is filled in later by due-date or cycle
    /// events.
    /// </summary>
    public void When(IssueCreatedV3 issueCreated)
    {
        _writer.Initialize(new IssueOverdueViewByViewId(issueCreated.Id),
            (view, e) =>
            {
                view.IssueId = e.Id;
                view.IssueState = Map(e.State);
            }, issueCreated);
    }

    public void Revert(IssueCreatedV3 issueCreated)
    {
        _writer.Remove(new IssueOverdueViewByViewId(issueCreated.Id), issueCreated);
    }

    public void When(IssueDelegatedV3 issueDelegated)
    {
        WhenIssueStateChanged(issueDelegated.IssueId, issueDelegated.State, issueDelegated);
    }

    public void When(IssueDelegationRevertedV2 issueDelegationReverted)
    {
        WhenIssueStateChanged(issueDelegationReverted.IssueId, issueDelegationReverted.State, issueDelegationReverted);
    }

    public void When(IssueAssigneeInvitationCancelledV1 issueAssigneeInvitationCancelled)
    {
        WhenIssueStateChanged(issueAssigneeInvitationCancelled.IssueId, issueAssigneeInvitationCancelled.State,
            issueAssigneeInvitationCancelled);
    }

    public void When(IssueAcceptedV1 issueAccepted)
    {
        WhenIssueStateChanged(issueAccepted.IssueId, issueAccepted.State, issueAccepted);
    }

    public void When(IssueRejectedV1 issueRejected)
    {
        WhenIssueStateChanged(issueRejected.IssueId, issueRejected.State, issueRejected);
    }

    public void When(IssueRejectedV2 issueRejected)
    {
        WhenIssueStateChanged(issueRejected.IssueId, issueRejected.State, issueRejected);
    }

    /// <summary>
    /// This event carries no target state, so the fixed InReview state is written. Resolution does
    /// the same with Resolved.
    /// </summary>
    public void When(IssueMovedToReviewV2 issueMovedToReview)
    {
        WhenIssueStateChanged(issueMovedToReview.IssueId, DomainState.InReview, issueMovedToReview);
    }

    public void When(IssueResolvedV4 issueResolved)
    {
        WhenIssueStateChanged(issueResolved.IssueId, DomainState.Resolved, issueResolved);
        // The due date is cleared only when the event asks for it. Otherwise the row keeps its
        // date after resolution.
        if (issueResolved.RemoveDueDate)
        {
            WhenDueDateChanged(issueResolved.IssueId, null, issueResolved);
        }
    }

    public void When(IssueReopenedV1 issueReopened)
    {
        WhenIssueStateChanged(issueReopened.IssueId, issueReopened.TargetState, issueReopened);
    }

    public void When(IssueReviewDeclinedV1 reviewDeclined)
    {
        WhenIssueStateChanged(reviewDeclined.IssueId, reviewDeclined.TargetState, reviewDeclined);
    }

    public void When(IssueReviewWithdrawnV1 reviewWithdrawn)
    {
        WhenIssueStateChanged(reviewWithdrawn.IssueId, reviewWithdrawn.TargetState, reviewWithdrawn);
    }

    public void When(IssueMarkedAsActiveV4 issueMarkedAsActive)
    {
        WhenIssueStateChanged(issueMarkedAsActive.IssueId, issueMarkedAsActive.State, issueMarkedAsActive);
    }

    public void When(IssueActivatedAfterDelayV1 issueActivatedAfterDelay)
    {
        WhenIssueStateChanged(issueActivatedAfterDelay.IssueId, issueActivatedAfterDelay.State,
            issueActivatedAfterDelay);
    }

    private void WhenIssueStateChanged(Id<Issue> issueId, DomainState newState,
        IDomainEvent domainEvent)
    {
        _writer.Update<IDomainEvent>(new IssueOverdueViewByViewId(issueId),
            (view, e) => { view.IssueState = Map(newState); }, domainEvent);
    }

    /// <summary>
    /// The cast goes by underlying numeric value, so both enums must keep matching values. A domain
    /// value with no counterpart still casts, giving an unnamed IssueState value.
    /// </summary>
    private IssueState Map(DomainState domainState) => (IssueState)domainState;

    /// <summary>
    /// Deletion only sets IsDeleted and keeps the row, unlike the Revert methods, which remove it.
    /// </summary>
    public void When(IssueDeletedV1 issueDeleted)
    {
        _writer.Update<IssueDeletedV1>(new IssueOverdueViewByViewId(issueDeleted.IssueId),
            (view, e) => { view.IsDeleted = true; }, issueDeleted);
    }
}
