/*
 * Provides named predicate specifications over issue details views. By holds lookups by issue, by
 * attached invitation or by cycle, and Where holds lookups by a user's role on the issue. The
 * implementations are private and are reached only through these factory methods. The view-id
 * specification also exposes a ViewId built from the issue id; the others expose an expression
 * tree plus an equivalent delegate as Filter.
 */
using System;
using System.Linq.Expressions;
using TaskManager.Common;
using TaskManager.Common.ReadModel;
using TaskManager.Domain.Cycles;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Issues.AssigneeInvitations;
using TaskManager.Domain.Users;
using TaskManager.ReadModel.Issues.Views;

namespace TaskManager.Infrastructure.DomainEventsObservers.Specifications;

internal class IssueDetailsViews
{
    public static class By
    {
        public static IViewByIdSpecification<IssueDetailsView> ViewId(Id<Issue> issueId)
            => new IssueByViewId(issueId);

        public static IViewSpecification<IssueDetailsView> AttachedInvitation(Id<Issue> issueId, Id<IssueAssigneeInvitation> invitationId)
            => new IssueByAttachedInvitation(issueId, invitationId);

        public static IViewSpecification<IssueDetailsView> CycleId(Id<Cycle> cycleId)
            => new IssueByCycle(cycleId);
    }

    public static class Where
    {
        public static IViewSpecification<IssueDetailsView> UserIsAcceptedCollaborator(Id<User> userId)
            => new AcceptedIssueCollaboratorSpecification(userId);

        public static IViewSpecification<IssueDetailsView> UserIsIssueCollaborator(Id<User> userId)
            => new IssueCollaboratorSpecification(userId);
    }

    private class IssueByViewId : IViewByIdSpecification<IssueDetailsView>
    {
        private readonly Id<Issue> _issueId;

        public IssueByViewId(Id<Issue> issueId)
        {
            _issueId = issueId;
            // ViewId and the predicate both derive from issueId, which keeps keyed lookup
            // consistent with matching on view.Id.
            ViewId = ViewId.FromEntityId(issueId);
        }

        public Expression<Func<IssueDetailsView, bool>> Expression
            => view => view.Id == _issueId.Value;
        
        public ViewId ViewId { get; }
    }

    private class IssueByAttachedInvitation : IViewSpecification<IssueDetailsView>
    {
        private readonly Id<Issue> _issueId;
        private readonly Id<IssueAssigneeInvitation> _invitationId;

        public IssueByAttachedInvitation(Id<Issue> issueId, Id<IssueAssigneeInvitation> invitationId)
        {
            _issueId = issueId;
            _invitationId = invitationId;
        }

        /// <summary>
        /// Both the issue id and the invitation id must match, so a view for the right issue but
        /// with a different AssigneeInvitationId is not selected.
        /// </summary>
        public Expression<Func<IssueDetailsView, bool>> Expression
            => x => x.Id == _issueId.Value && x.AssigneeInvitationId == _invitationId.Value;

        /// <summary>
        /// Filter repeats Expression; the two must be changed together or in-memory and query
        /// results will differ.
        /// </summary>
        public Func<IssueDetailsView, bool> Filter
            => x => x.Id == _issueId.Value && x.AssigneeInvitationId == _invitationId.Value;
    }

    private class IssueByCycle : IViewSpecification<IssueDetailsView>
    {
        private readonly Id<Cycle> _cycleId;

        public IssueByCycle(Id<Cycle> cycleId)
        {
            _cycleId = cycleId;
        }

        /// <summary>
        /// Selects every issue view in the given cycle, so several views can match.
        /// </summary>
        public Expression<Func<IssueDetailsView, bool>> Expression
            => view => view.CycleId == _cycleId.Value;

        public Func<IssueDetailsView, bool> Filter
            => view => view.CycleId == _cycleId.Value;
    }
        
    private class AcceptedIssueCollaboratorSpecification : IViewSpecification<IssueDetailsView>
    {
        private readonly Id<User> _userId;

        public AcceptedIssueCollaboratorSpecification(Id<User> userId)
        {
            _userId = userId;
        }

        /// <summary>
        /// Matches a view in which the user is either the assignee or the requester; either role is
        /// enough.
        /// </summary>
        public Expression<Func<IssueDetailsView, bool>> Expression
            => view => view.AssigneeId == _userId.Value || view.RequesterId == _userId.Value;

        public Func<IssueDetailsView, bool> Filter
            => view => view.AssigneeId == _userId.Value || view.RequesterId == _userId.Value;
    }

    private class IssueCollaboratorSpecification : IViewSpecification<IssueDetailsView>
    {
        private readonly Id<User> _userId;

        public IssueCollaboratorSpecification(Id<User> userId)
        {
            _userId = userId;
        }

        /// <summary>
        /// Uses the same assignee-or-requester condition as AcceptedIssueCollaboratorSpecification,
        /// so the two Where methods select the same views.
        /// </summary>
        public Expression<Func<IssueDetailsView, bool>> Expression
            => view => view.AssigneeId == _userId.Value || view.RequesterId == _userId.Value;

        public Func<IssueDetailsView, bool> Filter
            => view => view.AssigneeId == _userId.Value || view.RequesterId == _userId.Value;
    }
}
