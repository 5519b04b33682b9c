using Microsoft.EntityFrameworkCore;
using TaskManager.ReadModel.Collaborators.Views;
using TaskManager.ReadModel.Workgroups.Views;

namespace TaskManager.ReadModel.IssueParametersRecognition
{
    public partial class ChatGptIssuesParametersRecognitionContextQuery
    {
        /// <summary>
        /// The collaborators an issue may be given to: the members of the workgroup when one is
        /// named, else the user's most recently used collaborators; at most
        /// MAX_COLLABORATORS_COUNT, removed ones left out.
        /// </summary>
        private async Task<List<ChatGptIssuesParametersRecognitionContext.CollaboratorData>> GetCollaboratorData(IMaterializedViewsReadContext context)
        {
            var collaborators = context.View<CollaboratorViewItem>().Where(x => !x.IsRemoved);

            if (_workgroupId != null)
            {
                collaborators = collaborators.Where(x => context.View<WorkgroupMemberView>()
                    .Any(member => member.WorkgroupId == _workgroupId && member.MemberUserId == x.UserId));
            }
            else
            {
                collaborators = collaborators
                    .Where(x => x.UserId != _userId)
                    .OrderByDescending(x => context.View<CollaboratorPopularityRankView>()
                        .Where(rank => rank.UserId == x.UserId)
                        .Select(rank => rank.LastUsageDate)
                        .FirstOrDefault());
            }

            return await collaborators
                .Take(MAX_COLLABORATORS_COUNT)
                .Select(x => new ChatGptIssuesParametersRecognitionContext.CollaboratorData
                {
                    DisplayName = x.DisplayName,
                    UserId = x.UserId
                })
                .ToListAsync();
        }
    }
}
