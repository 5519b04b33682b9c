/*
 * Builds the by-id specification for an issue assignee invitation view, matching views whose Id
 * equals the invitation id and carrying a ViewId derived from that id for direct lookup.
 */
using TaskManager.Common;
using TaskManager.Common.ReadModel;
using TaskManager.Domain.Issues.AssigneeInvitations;
using TaskManager.ReadModel.Issues.Views;
using static System.FormattableString;

namespace TaskManager.Infrastructure.DomainEventsObservers.Specifications;

internal static class IssueAssigneeInvitationsViews
{
    public static class By
    {
        public static IViewByIdSpecification<IssueAssigneeInvitationsView> ViewId(
            Id<IssueAssigneeInvitation> invitationId)
        {
            return new IssueAssigneeInvitationsViewIdSpec(invitationId);
        }
    }

    private class IssueAssigneeInvitationsViewIdSpec : IViewByIdSpecification<IssueAssigneeInvitationsView>
    {
        public IssueAssigneeInvitationsViewIdSpec(Id<IssueAssigneeInvitation> invitationId)
        {
            _invitationId = invitationId;
            // ViewId and the predicate both come from the same invitation id, so either lookup
            // path reaches the same view, and the get-only property keeps the key fixed.
            ViewId = Common.ReadModel.ViewId.FromEntityId(invitationId);
        }

        public System.Linq.Expressions.Expression<Func<IssueAssigneeInvitationsView, bool>> Expression => view =>
            view.Id == _invitationId.Value;

        public ViewId ViewId { get; }

        private readonly Id<IssueAssigneeInvitation> _invitationId;
    }
}
