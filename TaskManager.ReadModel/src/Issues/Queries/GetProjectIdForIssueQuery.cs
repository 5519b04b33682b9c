/*
 * Finds an issue's project by searching the project details view for a row whose IssueId matches
 * and returning its ProjectId. It returns null when no row matches.
 */
using Microsoft.EntityFrameworkCore;
using TaskManager.Common.ReadModel;
using TaskManager.ReadModel.Projects.Views;

namespace TaskManager.ReadModel.Issues.Queries;

public class GetProjectIdForIssueQuery : IAsyncQuery<string?>
{
    private readonly string _issueId;

    public GetProjectIdForIssueQuery(string issueId)
    {
        _issueId = issueId;
    }

    public async Task<string?> ExecuteAsync(IMaterializedViewsReadContext readContext)
    {
        var projectId = await readContext
            .View<ProjectDetailsView>()
            .Where(x => x.IssueId == _issueId)
            .Select(x => x.ProjectId)
            .FirstOrDefaultAsync();

        return projectId;
    }
}
