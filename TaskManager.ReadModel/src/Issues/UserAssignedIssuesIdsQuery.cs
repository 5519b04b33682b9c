/*
 * Asynchronously returns ids of all non-deleted issues whose assignee is the given user, read from
 * IssueDetailsView.
 */
namespace TaskManager.ReadModel.Issues;

using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TaskManager.Common.ReadModel;
using Microsoft.EntityFrameworkCore;
using Views;

public class UserAssignedIssuesIdsQuery : IAsyncQuery<IEnumerable<string>>
{
    private readonly string _assigneeUserId;
    public UserAssignedIssuesIdsQuery(string assigneeUserId)
    {
        _assigneeUserId = assigneeUserId;
    }
    public async Task<IEnumerable<string>> ExecuteAsync(IMaterializedViewsReadContext context)
    {
        // Unlike IssuesWithDelayDateListQuery, any delay date is ignored; the result is a
        // materialized list exposed as IEnumerable.
        return await context.View<IssueDetailsView>()
            .Where(x => x.AssigneeId == _assigneeUserId && x.IsDeleted == false)
            .Select(x => x.Id)
            .ToListAsync();
    }
}
