/*
 * Lists every context owned by one user, sorted by name and then by id. Each row becomes a list
 * item whose last-used time is in Unix milliseconds.
 */
using TaskManager.ReadModel.Contexts.Views;
using TaskManager.Common.ReadModel;
using TaskManager.Common.Extensions.DateTime;

namespace TaskManager.ReadModel.Contexts;

public class ContextsListQuery : IQuery<IEnumerable<ContextListItem>>
{
    private readonly string _ownerId;

    public ContextsListQuery(string ownerId)
    {
        _ownerId = ownerId;
    }

    public IEnumerable<ContextListItem> Execute(IMaterializedViewsReadContext context)
    {
        // ToArray runs the database query at once and synchronously.
        var data = context.View<ContextDetailsView>().Where(c=>c.OwnerUserId == _ownerId).OrderBy(c=>c.Name).ThenBy(c=>c.ContextId).Select(c => new { c.ContextId, c.Color, c.Name, c.HasBeenUsed, c.LastUsed  }).ToArray();
        
        // The mapping is lazy over the loaded array, so each enumeration of the result builds new
        // ContextListItem objects.
        return data.Select(v=> new ContextListItem()
        {
            Id = v.ContextId,
            Color = v.Color,
            Name = v.Name,
            HasBeenUsed = v.HasBeenUsed,
            LastUsedTimeStamp = v.LastUsed?.ToUnixTimestampInMilliseconds()
        });
    }
}
