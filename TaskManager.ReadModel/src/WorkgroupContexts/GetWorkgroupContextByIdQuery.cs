/*
 * Synchronously looks up one workgroup context by id and maps it to a list item, or returns null
 * when no row has that id.
 */
using TaskManager.Common.ReadModel;

namespace TaskManager.ReadModel.WorkgroupContexts;

public class GetWorkgroupContextByIdQuery : IQuery<WorkgroupContextListItem>
{
    private readonly string _contextId;

    public GetWorkgroupContextByIdQuery(string contextId)
    {
        _contextId = contextId;
    }

    public WorkgroupContextListItem? Execute(IMaterializedViewsReadContext context)
    {
        // SingleOrDefault throws if more than one row shares the id, so the view is relied on to
        // hold one row per context.
        var item = context.View<Views.WorkgroupContextDetailsView>()
            .SingleOrDefault(x => x.WorkgroupContextId == _contextId);
        if (item == null)
        {
            return null;
        }

        // LastUsedTimeStamp is not set here, so it stays null even when the context has been used,
        // unlike in the list queries.
        return new WorkgroupContextListItem
        {
            Id = item.WorkgroupContextId,
            WorkgroupId = item.WorkgroupId,
            Color = item.Color,
            Name = item.Name,
            HasBeenUsed = item.HasBeenUsed
        };
    }
}
