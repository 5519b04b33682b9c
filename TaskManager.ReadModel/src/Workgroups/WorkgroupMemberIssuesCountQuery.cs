/*
 * Counts the issues in a workgroup that involve a given user, but returns null instead when the
 * workgroup does not exist or the user is not a member. Three queries run in order: a workgroup
 * lookup, a membership check, then a count over issue details left-joined to assignee invitations.
 */
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using TaskManager.Common.ReadModel;
using TaskManager.ReadModel.Issues.Views;
using TaskManager.ReadModel.Workgroups.Views;

namespace TaskManager.ReadModel.Workgroups
{
   public class WorkgroupMemberIssuesCountQuery: IAsyncQuery<int?>
   {
      readonly string _workgroupId;
      readonly string _userId;

      public WorkgroupMemberIssuesCountQuery (string workgroupId, string userId)
      {
         _workgroupId = workgroupId;
         _userId = userId;
      }

      public async Task<int?> ExecuteAsync (IMaterializedViewsReadContext context)
      {
         // SingleOrDefaultAsync throws if more than one workgroup row has this id.
         var workgroupExists = await context.View<WorkgroupView>()
                                            .SingleOrDefaultAsync(x => x.WorkgroupId == _workgroupId) is not null;

         if (!workgroupExists)
         {
            // Workgroup doesn't exist
            return null;
         }

         var isMember = await context.View<WorkgroupMemberView>()
                                     .AnyAsync(x => x.WorkgroupId == _workgroupId && x.MemberUserId == _userId);

         if (!isMember)
         {
            // The requester is not a member
            return null;
         }

         // The GroupJoin works as a left join, so an issue without a matching invitation gets a
         // null Invitation and is kept. An issue that is not deleted and belongs to the workgroup
         // is counted once when the user is its assignee, its requester or its invitation's
         // designated acceptor, even if several of these hold.
         var issuesCountQuery = context.View<IssueDetailsView>()
                                               .GroupJoin(context.View<IssueAssigneeInvitationsView>(),
                                                          i => i.AssigneeInvitationId,
                                                          inv => inv.Id,
                                                          (i, inv) => new {Issue = i, Invitation = inv.SingleOrDefault()})
                                               .Where(x => !x.Issue.IsDeleted &&
                                                           x.Issue.WorkgroupId == _workgroupId &&
                                                           (x.Issue.AssigneeId == _userId ||
                                                            x.Issue.RequesterId == _userId ||
                                                            (x.Invitation != null &&
                                                             x.Invitation.DesignatedAcceptorId == _userId)));

         var count = await issuesCountQuery.CountAsync();

         // Zero means the checks passed but no issue matched, which differs from the null returned
         // when a check fails.
         return count;
      }
   }
}
