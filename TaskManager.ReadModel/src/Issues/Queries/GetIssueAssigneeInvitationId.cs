/*
 * Reads one issue's assignee invitation ID from the issue details view by issue ID, returning null
 * when no issue has that ID.
 */
using Microsoft.EntityFrameworkCore;
using TaskManager.Common.ReadModel;
using TaskManager.ReadModel.Issues.Views;

namespace TaskManager.ReadModel.Issues.Queries;

public class GetIssueAssigneeInvitationId : IAsyncQuery<string?>
{
    private readonly string _issueId;

    public GetIssueAssigneeInvitationId(string issueId)
    {
        _issueId = issueId;
    }

    public async Task<string?> ExecuteAsync(IMaterializedViewsReadContext readContext)
    {
        // Projecting to the one column before FirstOrDefaultAsync reads just that value instead of
        // the whole row.
        return await readContext.View<IssueDetailsView>()
            .Where(x => x.Id == _issueId)
            .Select(x => x.AssigneeInvitationId)
            .FirstOrDefaultAsync();
    }
}
