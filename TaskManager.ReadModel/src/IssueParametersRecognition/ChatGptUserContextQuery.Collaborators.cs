/*
 * Picks the collaborators for the user context by joining collaborator rows to their popularity
 * rank on user id. The most recent uses come first.
 */
using Microsoft.EntityFrameworkCore;
using TaskManager.ReadModel.Collaborators.Views;

namespace TaskManager.ReadModel.IssueParametersRecognition;

public partial class ChatGptUserContextQuery
{
    /// <summary>
    /// The user's most recently used collaborators, newest use first, without removed ones and
    /// without the user, at most MAX_COLLABORATORS_COUNT.
    /// </summary>
    private async Task<List<ChatGptUserContext.CollaboratorData>> GetCollaboratorData(IMaterializedViewsReadContext context)
    {
        // This is an inner join, so a collaborator with no rank row is left out entirely. Take
        // comes after the ordering, so the limit keeps the latest uses rather than arbitrary rows.
        return await context
            .View<CollaboratorViewItem>()
            .Where(x => x.UserId != _userId && !x.IsRemoved)
            .Join(context.View<CollaboratorPopularityRankView>(),
                collaborator => collaborator.UserId,
                rank => rank.UserId,
                (collaborator, rank) => new { collaborator, rank })
            .OrderByDescending(x => x.rank.LastUsageDate)
            .Take(MAX_COLLABORATORS_COUNT)
            .Select(x => new ChatGptUserContext.CollaboratorData
            {
                DisplayName = x.collaborator.DisplayName,
                UserId = x.collaborator.UserId
            })
            .ToListAsync();
    }
}
