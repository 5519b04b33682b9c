/*
 * Projects assignee-invitation domain events into one IssueAssigneeInvitationsView per invitation,
 * keyed by the invitation id. The creation event initializes the view, and each later event
 * updates only the fields it affects on the view that the same ViewId spec finds.
 * DesignatedAcceptorId and IsRejectable always change together, so the view is rejectable exactly
 * while an acceptor is set.
 */
using TaskManager.Application;
using TaskManager.Domain.Issues.AssigneeInvitations.Events;
using TaskManager.Infrastructure.DomainEventsObservers.Specifications;
using TaskManager.Infrastructure.Views;
using TaskManager.ReadModel.Issues.Views;

namespace TaskManager.Infrastructure.DomainEventsObservers;

public class IssueAssigneeInvitationsObserver : UserDomainEventsObserver<IssueAssigneeInvitationsObserver>
{
    private readonly MaterializedViewProjectionWriter<IssueAssigneeInvitationsView> _writer;
    private readonly UserProfile _scopeUser;

    public IssueAssigneeInvitationsObserver(UserProfile userProfile, MaterializedViewProjectionWriter<IssueAssigneeInvitationsView> writer, UserProfile scopeUser) : base(userProfile)
    {
        _writer = writer;
        _scopeUser = scopeUser;
    }

    /// <summary>
    /// Starts the view with no designated acceptor and not rejectable, and takes the requester from
    /// the inviter on the event.
    /// </summary>
    public void When(IssueAssigneeInvitationCreatedV4 invitationCreated)
    {
        _writer.Initialize(IssueAssigneeInvitationsViews.By.ViewId(invitationCreated.AssigneeInvitationId), (view, e) =>
        {
            view.Id = e.AssigneeInvitationId.Value;
            view.DesignatedAcceptorId = default;
            view.RequesterId = e.InviterId.Value;
            view.IsRejectable = false;
        }, invitationCreated);
    }

    /// <summary>
    /// Setting an acceptor is what makes the invitation rejectable.
    /// </summary>
    public void When(DesignatedAcceptorSetV1 designatedAcceptorSet)
    {
        _writer.Update(IssueAssigneeInvitationsViews.By.ViewId(designatedAcceptorSet.AssigneeInvitationId), (view, e) =>
        {
            view.DesignatedAcceptorId = e.DesignatedAcceptorUserId.Value;
            view.IsRejectable = true;
        }, designatedAcceptorSet);
    }

    /// <summary>
    /// Reverses the acceptor-set handler: clears the acceptor back to default and turns
    /// rejectability off again.
    /// </summary>
    public void When(DesignatedAcceptorClearedV1 designatedAcceptorCleared)
    {
        _writer.Update(IssueAssigneeInvitationsViews.By.ViewId(designatedAcceptorCleared.AssigneeInvitationId), (view, e) =>
        {
            view.DesignatedAcceptorId = default;
            view.IsRejectable = false;
        }, designatedAcceptorCleared);
    }

    public void When(IssueAssigneeInvitationAcceptedV1 invitationAccepted)
    {
        _writer.Update(IssueAssigneeInvitationsViews.By.ViewId(invitationAccepted.AssigneeInvitationId), (view, e) =>
        {
            view.IsAccepted = true;
        }, invitationAccepted);
    }

    /// <summary>
    /// A reverted invitation is shown as rejected. Acceptance and rejection are separate flags, and
    /// neither handler resets the other.
    /// </summary>
    public void When(IssueAssigneeInvitationRevertedV2 invitationReverted)
    {
        _writer.Update(IssueAssigneeInvitationsViews.By.ViewId(invitationReverted.AssigneeInvitationId), (view, e) =>
        {
            view.IsRejected = true;
        }, invitationReverted);
    }

    /// <summary>
    /// Only the requester changes; acceptor and status flags keep their current values.
    /// </summary>
    public void When(InviterChangedV1 inviterChanged)
    {
        _writer.Update(IssueAssigneeInvitationsViews.By.ViewId(inviterChanged.AssigneeInvitationId), (view, e) =>
        {
            view.RequesterId = e.NewInviterId.Value;
        }, inviterChanged);
    }
}
