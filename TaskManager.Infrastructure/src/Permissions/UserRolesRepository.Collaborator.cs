using System.Linq;
using TaskManager.Application;
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.Domain.Workgroups;
using TaskManager.ReadModel.Issues.Views;
using TaskManager.ReadModel.Workgroups.Views;

namespace TaskManager.Infrastructure.Permissions
{
    public partial class UserRolesRepository
    {
        /// <summary>
        /// The requester or the accepted assignee gets that role, joined with membership of the
        /// issue's workgroup when the user is a member; a member who is neither gets the workgroup
        /// member role; anyone else gets null.
        /// </summary>
        public IAmIssueCollaborator GetIssueCollaborator(Id<User> userId, Id<Issue> issueId)
        {
            using var context = _contextFactory.Create();
            var issues = context.View<IssueDetailsView>();
            var workgroupMembers = context.View<WorkgroupMemberView>();

            var workgroupId = issues.Where(i => i.Id == issueId.Value)
                                    .Select(i => i.WorkgroupId)
                                    .FirstOrDefault();

            var isWorkgroupMember = workgroupId != null &&
                                    IsAny(IsUserIssueWorkgroupMember(issues, workgroupMembers, issueId, userId));

            if (IsAny(IsIssueRequester(issues, issueId, userId)))
            {
                return isWorkgroupMember
                    ? new IssueRequesterInAWorkgroup(userId, new Id<Workgroup>(workgroupId))
                    : new IssueRequester(userId);
            }

            if (IsAny(IsIssueAcceptedAssignee(issues, issueId, userId)))
            {
                return isWorkgroupMember
                    ? new IssueAssigneeInAWorkgroup(userId, new Id<Workgroup>(workgroupId))
                    : new IssueAssignee(userId);
            }

            return isWorkgroupMember
                ? new IssueWorkgroupMember(userId, new Id<Workgroup>(workgroupId))
                : null;
        }

        /// <summary>
        /// The user is the designated acceptor of the invitation still attached to the issue and
        /// neither accepted nor rejected yet.
        /// </summary>
        private static IQueryable<bool> IsUserIssuePendingCollaborator(
            IQueryable<IssueDetailsView> issues,
            IQueryable<IssueAssigneeInvitationsView> assigneeInvitations,
            Id<Issue> issueId,
            Id<User> userId)
        {
            return issues
                .Join(assigneeInvitations,
                      i => i.AssigneeInvitationId,
                      inv => inv.Id, (i, inv) => new { i, inv })
                .Where(h => h.i.Id == issueId.Value &&
                            h.inv.DesignatedAcceptorId == userId.Value &&
                            !h.inv.IsAccepted &&
                            !h.inv.IsRejected)
                .Select(h => true)
                .Take(1);
        }
    }
}
