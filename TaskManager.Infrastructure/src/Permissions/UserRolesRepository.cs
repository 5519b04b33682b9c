/*
 * Decides whether a user holds a given role on an issue or workgroup by running existence checks
 * against read-model views. Each public Get method opens its own read context from the factory and
 * builds one or more IQueryable<bool> checks, each yielding either no rows or a single true. It
 * hands them to IsAny, which combines them and evaluates them once. On success the method returns
 * a small role object whose implemented interfaces are the capabilities granted; otherwise it
 * returns null. The context is disposed when the method returns, so every check must be evaluated
 * before then, and IsAny's Any call does that.
 */
using System.Linq;
using System.Linq.Expressions;
using TaskManager.Application;
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Issues.AssigneeInvitations;
using TaskManager.Domain.Issues.Comments;
using TaskManager.Domain.IssueHelpRequests;
using TaskManager.Domain.Users;
using TaskManager.Domain.Workgroups;
using TaskManager.ReadModel;
using TaskManager.ReadModel.Issues.Views;
using TaskManager.ReadModel.Workgroups.Views;

namespace TaskManager.Infrastructure.Permissions
{
    public partial class UserRolesRepository : IUserRolesRepository
    {
        /// <summary>
        /// Holds only the factory, not a context, so no query state is shared between calls; every
        /// Get method creates and disposes its own context.
        /// </summary>
        private readonly ICreateMaterializedViewsReadContext _contextFactory;

        public UserRolesRepository(ICreateMaterializedViewsReadContext contextFactory)
        {
            _contextFactory = contextFactory;
        }

        /// <summary>
        /// Grants commenting only to the issue's owner (OwnerUserId) through HasAccessToIssue. An
        /// unknown issue id produces an empty query and therefore null, not an exception.
        /// </summary>
        public ICanCommentIssue GetIssueCommentator(Id<User> userId, Id<Issue> issueId)
        {
            using var context = _contextFactory.Create();
            var issues = context.View<IssueDetailsView>();

            return IsAny(HasAccessToIssue(issues, issueId, userId))
                ? new IssueCommentator(userId)
                : null;
        }

        public ICanManageIssueDelegation GetIssueDelegationManager(Id<User> userId, Id<Issue> issueId)
        {
            using var context = _contextFactory.Create();
            var issues = context.View<IssueDetailsView>();

            // Only the requester may manage delegation. Assignees, watchers and workgroup members
            // get null here.
            return IsAny(IsIssueRequester(issues, issueId, userId))
                ? new IssueDelegationManager(userId)
                : null;
        }

        public ICanManageWorkgroupMembers GetWorkgroupMembersManager(Id<User> userId, Id<Workgroup> workgroupId)
        {
            using var context = _contextFactory.Create();
            var workgroupMembers = context.View<WorkgroupMemberView>();

            // Any member of the workgroup passes, with no further role check. The returned object
            // also carries the workgroup id, because WorkgroupMembersManager implements
            // IWorkgroupMember.
            return IsAny(IsWorkgroupMember(workgroupMembers, workgroupId, userId))
                ? new WorkgroupMembersManager(userId, workgroupId)
                : null;
        }

        /// <summary>
        /// The test is inverted and ignores the user entirely. The creator role is granted only
        /// while no issue with this id exists in the view. For example, a fresh id finds no row, so
        /// IssueCreator is returned; an id already present yields null for every user.
        /// </summary>
        public ICreateIssue GetIssueCreatorRole(Id<User> userId, Id<Issue> issueId)
        {
            using var context = _contextFactory.Create();

            return !context.View<IssueDetailsView>().Any(x => x.Id == issueId.Value)
                ? new IssueCreator(userId)
                : null;
        }

        public ICanPingCollaborators GetIssuePingsSender(Id<User> userId, Id<Issue> issueId)
        {
            using var context = _contextFactory.Create();
            var issues = context.View<IssueDetailsView>();
            var issueWatchers = context.View<IssueWatchersView>();
            var assigneeInvitationsView = context.View<IssueAssigneeInvitationsView>();
            var workgroupMembers = context.View<WorkgroupMemberView>();

            // Any one of the four checks is enough to send pings: accepted collaborator, pending
            // collaborator, member of the issue's workgroup, or watcher. For example, a user who
            // only watches the issue fails the first three checks, and the watcher join then
            // supplies the single true.
            return IsAny(IsIssueAcceptedCollaborator(issues, issueId, userId),
                    IsUserIssuePendingCollaborator(issues, assigneeInvitationsView, issueId, userId),
                    IsUserIssueWorkgroupMember(issues, workgroupMembers, issueId, userId),
                    UserIsIssueWatcher(issues, issueWatchers, issueId, userId))
                ? new IssuePingsSender(userId)
                : null;
        }

        public ICanEditIssue GetIssueEditor(Id<User> userId, Id<Issue> issueId)
        {
            using var context = _contextFactory.Create();
            var issues = context.View<IssueDetailsView>();

            // Editing needs the requester or an assignee with no open AssigneeInvitationId. Being
            // owner, watcher or helper alone does not qualify.
            return IsAny(IsIssueAcceptedCollaborator(issues, issueId, userId))
                ? new IssueEditor(userId)
                : null;
        }

        public ICanManageIssueCycle GetIssueCycleManager(Id<User> userId, Id<Issue> issueId)
        {
            using var context = _contextFactory.Create();
            var issues = context.View<IssueDetailsView>();

            // Covers the same users as IsIssueAcceptedCollaborator, but as two separate checks
            // that IsAny unions.
            return IsAny(IsIssueRequester(issues, issueId, userId), IsIssueAcceptedAssignee(issues, issueId, userId))
                ? new IssueCycleManager(userId)
                : null;
        }

        public IAmIssueRequester GetIssueRequester(Id<User> userId, Id<Issue> issueId)
        {
            using var context = _contextFactory.Create();
            var issues = context.View<IssueDetailsView>();

            return IsAny(IsIssueRequester(issues, issueId, userId))
                ? new IssueRequester(userId)
                : null;
        }

        public IAmIssueAssignee GetIssueAssignee(Id<User> userId, Id<Issue> issueId)
        {
            using var context = _contextFactory.Create();
            var issues = context.View<IssueDetailsView>();

            return IsAny(IsIssueAcceptedAssignee(issues, issueId, userId))
                ? new IssueAssignee(userId)
                : null;
        }

        public ICanChangeHelpRequest GetHelpRequestEditor(Id<User> userId, Id<Issue> issueId)
        {
            using var context = _contextFactory.Create();
            var issues = context.View<IssueDetailsView>();

            // The issue's helper (HelperUserId) may change the help request even without being
            // requester or accepted assignee.
            return IsAny(IsIssueAcceptedCollaborator(issues, issueId, userId), UserIsHelper(issues, issueId, userId))
                ? new HelpRequestManager(userId)
                : null;
        }

        public ICanManageIssueWatchers GetIssueWatchersManager(Id<User> userId, Id<Issue> issueId)
        {
            using var context = _contextFactory.Create();
            var issues = context.View<IssueDetailsView>();

            // Like commenting, watcher management is tied to OwnerUserId, not to the requester or
            // assignee fields.
            return IsAny(HasAccessToIssue(issues, issueId, userId))
                ? new IssueWatchersManager(userId)
                : null;
        }

        /// <summary>
        /// Each predicate yields either an empty set or {true}. Union has set semantics, so any
        /// number of {true} results collapse into one row, and Any then reports whether that row
        /// exists. For example, {} ∪ {true} ∪ {} gives true, while all-empty gives false. First()
        /// throws on an empty array, so every caller passes at least one check.
        /// </summary>
        private bool IsAny(params IQueryable<bool>[] predicates)
        {
            var resultQuery = predicates.First();
            foreach (var query in predicates.Skip(1))
                resultQuery = resultQuery.Union(query);

            // Because Any runs here, the whole union is evaluated while the caller's context is
            // still open.
            return resultQuery.Any(x => x == true);
        }

        private static IQueryable<bool> IsIssueAcceptedCollaborator(
            IQueryable<IssueDetailsView> issues,
            Id<Issue> issueId,
            Id<User> userId)
        {
            // && binds tighter than ||. The user qualifies as the requester, or as the assignee
            // while AssigneeInvitationId is null. For example, AssigneeId equal to the user with
            // an invitation id set gives no row, unless the same user is also the requester.
            return issues
                .Where(i => i.Id == issueId.Value && (i.RequesterId == userId.Value ||
                                                            i.AssigneeId == userId.Value &&
                                                            i.AssigneeInvitationId == null))
                .Select(i => true)
                .Take(1);
        }

        private static IQueryable<bool> UserIsHelper(
            IQueryable<IssueDetailsView> issues,
            Id<Issue> issueId,
            Id<User> userId)
        {
            // True only when the user is recorded as the issue's HelperUserId.
            return issues
                .Where(i => i.Id == issueId.Value && i.HelperUserId == userId.Value)
                .Select(i => true)
                .Take(1);
        }

        private static IQueryable<bool> IsUserIssueWorkgroupMember(
            IQueryable<IssueDetailsView> issues,
            IQueryable<WorkgroupMemberView> workgroupMembers,
            Id<Issue> issueId,
            Id<User> userId)
        {
            // Joins issues to workgroup member rows on WorkgroupId, then keeps rows for this issue
            // and this member. Every member of the issue's workgroup passes, whatever their role
            // on the issue.
            return issues
                .Join(workgroupMembers,
                      i => i.WorkgroupId,
                      wc => wc.WorkgroupId, (i, wc) => new { i, wc })
                .Where(h => h.wc.MemberUserId == userId.Value && h.i.Id == issueId.Value)
                .Select(h => true)
                .Take(1);
        }

        private IQueryable<bool> UserIsIssueWatcher(
            IQueryable<IssueDetailsView> issues,
            IQueryable<IssueWatchersView> issueWatchers,
            Id<Issue> issueId,
            Id<User> userId)
        {
            // Joins issues to watcher rows on the issue id, so a watcher row counts only if the
            // issue itself is present in IssueDetailsView.
            return issues
                .Join(issueWatchers,
                      i => i.Id,
                      w => w.IssueId, (i, w) => new { i, w })
                .Where(h => h.i.Id == issueId.Value && h.w.WatcherUserId == userId.Value)
                .Select(h => true)
                .Take(1);
        }

        private static IQueryable<bool> IsIssueRequester(
            IQueryable<IssueDetailsView> issues,
            Id<Issue> issueId,
            Id<User> userId)
        {
            // Plain requester match. Nothing here looks at assignee or invitation state.
            return issues
                .Where(i => i.Id == issueId.Value && i.RequesterId == userId.Value)
                .Select(i => true)
                .Take(1);
        }

        private static IQueryable<bool> IsIssueAcceptedAssignee(
            IQueryable<IssueDetailsView> issues,
            Id<Issue> issueId,
            Id<User> userId)
        {
            // An assignee counts only while the issue has no AssigneeInvitationId. A user who is
            // assigned while an invitation id is still set is not matched.
            return issues
                .Where(i => i.Id == issueId.Value && i.AssigneeId == userId.Value &&
                            i.AssigneeInvitationId == null)
                .Select(i => true)
                .Take(1);
        }

        private static IQueryable<bool> IsWorkgroupMember(
            IQueryable<WorkgroupMemberView> workgroupMembers,
            Id<Workgroup> workgroupId,
            Id<User> userId)
        {
            // Reads only the membership view. A nonexistent workgroup simply yields no rows.
            return workgroupMembers
                .Where(wm => wm.WorkgroupId == workgroupId.Value && wm.MemberUserId == userId.Value)
                .Select(wm => true)
                .Take(1);
        }

        private static IQueryable<bool> HasAccessToIssue(
            IQueryable<IssueDetailsView> issues,
            Id<Issue> issueId,
            Id<User> userId)
        {
            // Access is defined by OwnerUserId alone. The other role columns play no part.
            return issues
                .Where(i => i.Id == issueId.Value && i.OwnerUserId == userId.Value)
                .Select(i => true)
                .Take(1);
        }

        /// <summary>
        /// The role objects carry only ids. What a holder may do is fixed by the interface list, so
        /// adding or removing an interface here changes the granted capabilities for every
        /// GetIssueRequester result.
        /// </summary>
        private class IssueRequester :
            IAmIssueRequester,
            IAmIssueCollaborator,
            ICanEditIssue,
            ICanAddAttachment,
            ICanManageIssueCycle,
            ICanManageIssueDelegation,
            ICanInviteAssignee,
            ICanCancelIssueAssigneeInvitation,
            ICanResolveIssue,
            ICanDeclineReview,
            ICanManageProjectBelonging,
            ICanChangeRequester
        {
            public IssueRequester(Id<User> userId) => UserId = userId;

            public Id<User> UserId { get; }
        }

        /// <summary>
        /// Returned by GetIssueAssignee for an assignee with no open invitation. Unlike the
        /// requester role, it includes watcher and help-request management but not issue cycle or
        /// delegation management.
        /// </summary>
        private class IssueAssignee :
            IAmIssueAssignee,
            ICanMoveIssueToReview,
            ICanEditIssue,
            ICanAddAttachment,
            ICanWithdrawReview,
            IAmIssueCollaborator,
            ICanActivateAfterDelay,
            ICanManageIssueWatchers,
            ICanChangeHelpRequest
        {
            public IssueAssignee(Id<User> userId) => UserId = userId;

            public Id<User> UserId { get; }
        }

        /// <summary>
        /// Has the requester's full interface set plus the workgroup member interfaces, and stores
        /// the workgroup id needed by IWorkgroupMember.
        /// </summary>
        private class IssueRequesterInAWorkgroup :
            IAmIssueRequester,
            IAmIssueCollaborator,
            ICanEditIssue,
            ICanAddAttachment,
            ICanManageIssueCycle,
            ICanManageIssueDelegation,
            ICanInviteAssignee,
            ICanCancelIssueAssigneeInvitation,
            ICanResolveIssue,
            ICanDeclineReview,
            ICanManageProjectBelonging,
            ICanChangeRequester,
            IAmIssueWorkgroupMember,
            IWorkgroupMember
        {
            public IssueRequesterInAWorkgroup(Id<User> userId, Id<Workgroup> workgroupId)
            {
                UserId = userId;
                WorkgroupId = workgroupId;
            }

            public Id<Workgroup> WorkgroupId { get; }

            public Id<User> UserId { get; }
        }

        /// <summary>
        /// Extends the assignee's set with inviting or cancelling assignees and changing the
        /// requester, which plain IssueAssignee lacks, plus the workgroup member interfaces.
        /// </summary>
        private class IssueAssigneeInAWorkgroup :
            IAmIssueAssignee,
            ICanMoveIssueToReview,
            ICanEditIssue,
            ICanAddAttachment,
            ICanWithdrawReview,
            IAmIssueCollaborator,
            ICanActivateAfterDelay,
            ICanManageIssueWatchers,
            ICanChangeHelpRequest,
            IAmIssueWorkgroupMember,
            ICanInviteAssignee,
            ICanCancelIssueAssigneeInvitation,
            IWorkgroupMember,
            ICanChangeRequester
        {
            public IssueAssigneeInAWorkgroup(Id<User> userId, Id<Workgroup> workgroupId)
            {
                UserId = userId;
                WorkgroupId = workgroupId;
            }

            public Id<Workgroup> WorkgroupId { get; }

            public Id<User> UserId { get; }
        }

        /// <summary>
        /// Workgroup membership on an issue grants collaboration, assignee invitation control and
        /// requester change, but no editing or attachments.
        /// </summary>
        private class IssueWorkgroupMember :
            IAmIssueWorkgroupMember,
            IAmIssueCollaborator,
            ICanInviteAssignee,
            ICanCancelIssueAssigneeInvitation,
            IWorkgroupMember,
            ICanChangeRequester
        {
            public IssueWorkgroupMember(Id<User> userId, Id<Workgroup> workgroupId)
            {
                UserId = userId;
                WorkgroupId = workgroupId;
            }

            public Id<Workgroup> WorkgroupId { get; }

            public Id<User> UserId { get; }
        }

        /// <summary>
        /// Granted to the issue owner by GetIssueCommentator. Commenting comes with permission to
        /// add attachments.
        /// </summary>
        private class IssueCommentator :
            ICanCommentIssue,
            ICanAddAttachment
        {
            public IssueCommentator(Id<User> userId) => UserId = userId;

            public Id<User> UserId { get; }
        }

        private class IssueDelegationManager :
            ICanManageIssueDelegation,
            ICanEditIssue,
            ICanAddAttachment,
            ICanManageIssueCycle,
            ICanInviteAssignee,
            ICanCancelIssueAssigneeInvitation
        {
            public IssueDelegationManager(Id<User> userId) => UserId = userId;

            public Id<User> UserId { get; }
        }
        
        /// <summary>
        /// Returned to any workgroup member by GetWorkgroupMembersManager. Besides managing
        /// members, it grants issue delegation, cycle, editing and invitation capabilities.
        /// </summary>
        private class WorkgroupMembersManager :
            ICanManageWorkgroupMembers,
            ICanManageIssueDelegation,
            ICanEditIssue,
            ICanAddAttachment,
            ICanManageIssueCycle,
            ICanInviteAssignee,
            ICanCancelIssueAssigneeInvitation,
            IAmIssueWorkgroupMember,
            IAmIssueCollaborator,
            IWorkgroupMember,
            ICanChangeRequester
        {
            public WorkgroupMembersManager(Id<User> userId, Id<Workgroup> workgroupId)
            {
                UserId = userId;
                WorkgroupId = workgroupId;
            }

            public Id<Workgroup> WorkgroupId { get; }

            public Id<User> UserId { get; }
        }

        /// <summary>
        /// Returned only when the issue id is not yet in the view. It bundles the capabilities
        /// needed to set up the new issue, including delegation, cycle and assignee invitations.
        /// </summary>
        private class IssueCreator :
            ICreateIssue,
            ICanEditIssue,
            ICanAddAttachment,
            ICanManageIssueDelegation,
            ICanManageIssueCycle,
            ICanInviteAssignee,
            ICanCancelIssueAssigneeInvitation,
            ICanChangeRequester
        {
            public IssueCreator(Id<User> userId) => UserId = userId;

            public Id<User> UserId { get; }
        }

        /// <summary>
        /// Carries a single capability, so a ping sender gains no edit or attachment rights from
        /// this object.
        /// </summary>
        private class IssuePingsSender :
            ICanPingCollaborators
        {
            public IssuePingsSender(Id<User> userId) => UserId = userId;

            public Id<User> UserId { get; }
        }

        /// <summary>
        /// Returned to accepted collaborators by GetIssueEditor. Editing comes with attachments.
        /// </summary>
        private class IssueEditor :
            ICanEditIssue,
            ICanAddAttachment
        {
            public IssueEditor(Id<User> userId) => UserId = userId;

            public Id<User> UserId { get; }
        }

        /// <summary>
        /// Returned to the requester or accepted assignee. Cycle management also carries edit and
        /// attachment rights.
        /// </summary>
        private class IssueCycleManager :
            ICanManageIssueCycle,
            ICanEditIssue,
            ICanAddAttachment
        {
            public IssueCycleManager(Id<User> userId) => UserId = userId;

            public Id<User> UserId { get; }
        }


        /// <summary>
        /// Granted to collaborators and helpers. Its only capability is changing the help request,
        /// so a helper gains nothing else from it.
        /// </summary>
        private class HelpRequestManager : ICanChangeHelpRequest
        {
            public Id<User> UserId { get; }

            public HelpRequestManager(Id<User> userId) => UserId = userId;
        }

        /// <summary>
        /// Given to the issue owner. Besides managing watchers, it also grants editing and
        /// attachments.
        /// </summary>
        private class IssueWatchersManager : ICanManageIssueWatchers,
                                             ICanEditIssue,
                                             ICanAddAttachment
        {
            public Id<User> UserId { get; }

            public IssueWatchersManager(Id<User> userId)
            {
                UserId = userId;
            }
        }
    }
}
