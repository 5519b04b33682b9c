using Microsoft.EntityFrameworkCore;
using TaskManager.Common.ReadModel;
using TaskManager.ReadModel.Issues.Views;

namespace TaskManager.ReadModel.Issues.Queries;

/// <summary>
/// New version of model that uses per-use case simple query definitions
/// </summary>
public class IssueDataExistsQuery : IAsyncQuery<bool>
{
    private readonly string _issueId;

    public IssueDataExistsQuery(string issueId)
    {
        _issueId = issueId;
    }

    public async Task<bool> ExecuteAsync(IMaterializedViewsReadContext readContext)
    {
        // Only checks the details view; an issue present elsewhere but not yet projected here
        // reports false.
        return await readContext.View<IssueDetailsView>().AnyAsync(x => x.Id == _issueId);
    }
}
