/*
 * Projects who requested an issue and who is assigned to it into the IssueDetailsView row keyed by
 * the issue's id. Creation writes both ids through SetSingle. Each later event then updates only
 * AssigneeId, except a requester change, which sets the requester and also the assignee when the
 * event carries one. Each event type reads the assignee from its own field: AssigneeId,
 * NewAssigneeId or TargetAssigneeId. Reassignment is the only handler that passes a change source,
 * obtained from the injected factory.
 */
using TaskManager.Application;
using TaskManager.Domain.Issues.Events;
using TaskManager.Infrastructure.DomainEventsObservers.Specifications;
using TaskManager.Infrastructure.Views;
using TaskManager.ReadModel.Issues.Views;

namespace TaskManager.Infrastructure.DomainEventsObservers;

public class IssuesCollaboratorsEventsObserver : UserDomainEventsObserver<IssuesCollaboratorsEventsObserver>
{
    private readonly MaterializedViewProjectionWriter<IssueDetailsView> _detailsWriter;
    private readonly ICreateMaterializedViewChangeSource _changeSourceFactory;

    public IssuesCollaboratorsEventsObserver(MaterializedViewProjectionWriter<IssueDetailsView> detailsWriter, UserProfile profile, ICreateMaterializedViewChangeSource changeSourceFactory) : base(profile)
    {
        _detailsWriter = detailsWriter;
        _changeSourceFactory = changeSourceFactory;
    }

    public void When(Domain.Issues.Events.IssueCreated.IssueCreatedV3 issueCreatedV3)
    {
        // SetSingle writes both collaborator ids at creation; every other handler here uses
        // Update, which targets the row that already exists for the issue.
        _detailsWriter.SetSingle(spec: IssueDetailsViews.By.ViewId(issueCreatedV3.Id),
            applyEvent: (item, e) =>
            {
                item.AssigneeId = e.AssigneeId!.Value;
                item.RequesterId = e.RequesterId.Value;
            },
            storedEvent: issueCreatedV3);
    }

    public void When(Domain.Issues.Events.IssueDelegated.IssueDelegatedV3 issueDelegatedV3)
    {
        _detailsWriter.Update(spec: IssueDetailsViews.By.ViewId(issueDelegatedV3.IssueId),
            applyEvent: (view, e) => view.AssigneeId = e.AssigneeId!.Value,
            storedEvent: issueDelegatedV3
        );
    }

    public void When(Domain.Issues.Events.IssueAssigneeSet.IssueAssigneeAcceptedV2 issueAccepted)
    {
        _detailsWriter.Update(spec: IssueDetailsViews.By.ViewId(issueAccepted.IssueId),
            applyEvent: (view, e) => view.AssigneeId = e.AssigneeId!.Value,
            storedEvent: issueAccepted);
    }

    /// <summary>
    /// Rejection reads NewAssigneeId rather than AssigneeId, so the view shows the assignee named
    /// by the rejection event itself.
    /// </summary>
    public void When(Domain.Issues.Events.IssueRejected.IssueRejectedV2 issueRejected)
    {
        _detailsWriter.Update(spec: IssueDetailsViews.By.ViewId(issueRejected.IssueId),
            applyEvent: (view, e) => view.AssigneeId = e.NewAssigneeId.Value,
            storedEvent: issueRejected);
    }

    public void When(Domain.Issues.Events.IssueDelegationReverted.IssueDelegationRevertedV2 issueDelegationRevertedV2)
    {
        _detailsWriter.Update(spec: IssueDetailsViews.By.ViewId(issueDelegationRevertedV2.IssueId),
            applyEvent: (view, e) => view.AssigneeId = e.AssigneeId!.Value,
            storedEvent: issueDelegationRevertedV2);
    }

    /// <summary>
    /// Like rejection, a cancelled invitation sets the assignee from NewAssigneeId, which is not
    /// nullable on this event.
    /// </summary>
    public void When(Domain.Issues.Events.IssueAssigneeInvitationCancelled.IssueAssigneeInvitationCancelledV1
        issueAssigneeInvitationCancelledV1)
    {
        _detailsWriter.Update(spec: IssueDetailsViews.By.ViewId(issueAssigneeInvitationCancelledV1.IssueId),
            applyEvent: (view, e) => view.AssigneeId = e.NewAssigneeId.Value,
            storedEvent: issueAssigneeInvitationCancelledV1);
    }

    /// <summary>
    /// This is the only update here that passes a change source. A fresh external change source is
    /// created from the factory on every call.
    /// </summary>
    public void When(Domain.Issues.Events.IssueReassigned.IssueReassignedV1 issueReassignedV1)
    {
        _detailsWriter.Update(
            spec: IssueDetailsViews.By.ViewId(issueReassignedV1.IssueId),
            applyEvent: (view, e) => view.AssigneeId = e.TargetAssigneeId.Value,
            storedEvent: issueReassignedV1,
            changeSource: _changeSourceFactory.CreateExternalChangeSource());
    }

    public void When(Domain.Issues.Events.RequesterSet.RequesterSetV2 requesterSet)
    {
        _detailsWriter.Update(spec: IssueDetailsViews.By.ViewId(requesterSet.IssueId),
            applyEvent: (view, e) =>
            {
                view.RequesterId = e.NewRequesterUserId.Value;
                // The assignee is optional on this event. For example, an event with requester B
                // and no assignee changes only RequesterId and keeps the current AssigneeId.
                if (e.AssigneeUserId.HasValue)
                    view.AssigneeId = e.AssigneeUserId.Value;
            },
            storedEvent: requesterSet);
    }
}
