/*
 * Looks up one context by id and returns its id, color and name as a list item, or null if no such
 * context exists.
 */
using TaskManager.ReadModel.Contexts.Views;
using TaskManager.Common.ReadModel;

namespace TaskManager.ReadModel.Contexts;

public class GetContextListItemByIdQuery : IQuery<ContextListItem>
{
    private readonly string _contextId;

    public GetContextListItemByIdQuery(string contextId)
    {
        _contextId = contextId;
    }
    
    public ContextListItem Execute(IMaterializedViewsReadContext context)
    {
        // SingleOrDefault throws if more than one view has this id.
        var contextView = context.View<ContextDetailsView>().SingleOrDefault(x => x.ContextId == _contextId);
        if(contextView == null)
            return null;
            
        // HasBeenUsed and LastUsedTimeStamp keep their defaults (false and null) here, unlike in
        // the list queries.
        return new ContextListItem
        {
            Id = contextView.ContextId.ToString(),
            Color = contextView.Color,
            Name = contextView.Name
        };
    }
}
