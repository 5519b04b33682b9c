/*
 * Fetches the contexts whose ids appear in the given array and maps them to list items. Rows are
 * sorted by name, with id breaking ties so equal names keep a stable order. The last-used time is
 * converted to Unix milliseconds after the rows are loaded.
 */
using Microsoft.EntityFrameworkCore;
using TaskManager.Common.Extensions.DateTime;
using TaskManager.Common.ReadModel;
using TaskManager.ReadModel.WorkgroupContexts.Views;

namespace TaskManager.ReadModel.WorkgroupContexts;

public class WorkgroupContextsListByIdsQuery : IAsyncQuery<IReadOnlyCollection<WorkgroupContextListItem>>
{
    private readonly string[] _ids;

    public WorkgroupContextsListByIdsQuery(string[] ids)
    {
        _ids = ids;
    }

    public async Task<IReadOnlyCollection<WorkgroupContextListItem>> ExecuteAsync(IMaterializedViewsReadContext context)
    {
        return (await context.View<WorkgroupContextDetailsView>()
            .Where(c => _ids.Contains(c.WorkgroupContextId))
            .OrderBy(c => c.Name)
            .ThenBy(c => c.WorkgroupContextId)
            .Select(c => new { c.WorkgroupContextId, c.WorkgroupId, c.Color, c.Name, c.HasBeenUsed, c.LastUsed })
            .ToArrayAsync()).Select(c => new WorkgroupContextListItem
        {
            Id = c.WorkgroupContextId,
            WorkgroupId = c.WorkgroupId,
            Color = c.Color,
            Name = c.Name,
            HasBeenUsed = c.HasBeenUsed,
            LastUsedTimeStamp = c.LastUsed?.ToUnixTimestampInMilliseconds()
        }).ToArray();
    }
}
