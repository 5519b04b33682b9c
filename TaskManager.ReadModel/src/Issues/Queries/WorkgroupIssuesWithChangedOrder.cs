/*
 * Finds the ids of issues listed in the order lists of workgroup sections whose list names are
 * among the given changed names. Section views are filtered on list name, then joined to issue
 * order items.
 */
using TaskManager.Common.ReadModel;
using Microsoft.EntityFrameworkCore;
using TaskManager.ReadModel.Issues.Views;
using TaskManager.ReadModel.Workgroups.Views;

namespace TaskManager.ReadModel.Issues.Queries;

public class WorkgroupIssuesWithChangedOrder(
    IEnumerable<string> changedOrderedListsSections) : IAsyncQuery<IReadOnlyCollection<string>>
{
    /// <summary>
    /// The names are copied into an array once at construction, so the Contains filter works on a
    /// fixed list even if the source sequence is lazy.
    /// </summary>
    private readonly string[] _changedOrderedListsSections = changedOrderedListsSections.ToArray();

    public async Task<IReadOnlyCollection<string>> ExecuteAsync(IMaterializedViewsReadContext readContext)
    {
        var changedWorkgroupSections = readContext
            .View<WorkgroupSectionsView>()
            .Where(x => _changedOrderedListsSections.Contains(x.IssuesListName));

        var issuesOrder = readContext.View<IssueOrderListItemView>();

        // This is an inner join on list name, so an issue id appears once for each matching
        // section row. No distinct step is applied.
        return await changedWorkgroupSections.Join(issuesOrder,
                ws => ws.IssuesListName,
                io => io.ListName,
                (ws, io) => io.IssueId)
           .ToListAsync();
    }
}
