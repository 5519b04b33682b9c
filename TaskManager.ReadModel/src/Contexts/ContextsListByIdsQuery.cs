/*
 * Loads the contexts whose ids are in the given array, ordered by name and then by id, and maps
 * each row to a list item. The last-used time becomes Unix milliseconds.
 */
using TaskManager.ReadModel.Contexts.Views;
using TaskManager.Common.ReadModel;
using TaskManager.Common.Extensions.DateTime;
using Microsoft.EntityFrameworkCore;

namespace TaskManager.ReadModel.Contexts;

public class ContextsListByIdsQuery : IAsyncQuery<IReadOnlyCollection<ContextListItem>>
{
    private readonly string[] _ids;

    public ContextsListByIdsQuery(string[] ids)
    {
        _ids = ids;
    }

    public async Task<IReadOnlyCollection<ContextListItem>> ExecuteAsync(IMaterializedViewsReadContext context)
    {
        // Only five columns are projected. ThenBy on the id keeps the order fixed when names tie.
        // An empty id array matches no rows and gives an empty result.
        var data = await context.View<ContextDetailsView>().Where(c=>_ids.Contains(c.ContextId)).OrderBy(c=>c.Name).ThenBy(c=>c.ContextId).Select(c => new { c.ContextId, c.Color, c.Name, c.HasBeenUsed, c.LastUsed }).ToArrayAsync();
        
        return data.Select(v=> new ContextListItem()
        {
            Id = v.ContextId,
            Color = v.Color,
            Name = v.Name,
            HasBeenUsed = v.HasBeenUsed,
            LastUsedTimeStamp = v.LastUsed?.ToUnixTimestampInMilliseconds()
        }).ToArray();
    }
}
