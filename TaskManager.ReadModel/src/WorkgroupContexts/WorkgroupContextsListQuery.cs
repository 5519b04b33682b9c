/*
 * Synchronously lists every context in one workgroup and maps each to a list item with a
 * Unix-millisecond last-used time. Sorting by name and then by id keeps the order stable when
 * names repeat.
 */
using TaskManager.Common.Extensions.DateTime;
using TaskManager.Common.ReadModel;
using TaskManager.ReadModel.WorkgroupContexts.Views;

namespace TaskManager.ReadModel.WorkgroupContexts;

public class WorkgroupContextsListQuery : IQuery<IEnumerable<WorkgroupContextListItem>>
{
    private readonly string _workgroupId;

    public WorkgroupContextsListQuery(string workgroupId)
    {
        _workgroupId = workgroupId;
    }
    public IEnumerable<WorkgroupContextListItem> Execute(IMaterializedViewsReadContext context)
    {
        return context.View<WorkgroupContextDetailsView>()
            .Where(c => c.WorkgroupId == _workgroupId)
            .OrderBy(c => c.Name)
            .ThenBy(c => c.WorkgroupContextId)
            .Select(c => new { c.WorkgroupContextId, c.WorkgroupId, c.Color, c.Name, c.HasBeenUsed, c.LastUsed })
            .ToArray()
            .Select(c => new WorkgroupContextListItem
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
