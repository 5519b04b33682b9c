/*
 * Checks that no other context in the same workgroup already uses the given name. The context's
 * own row is excluded by id, so keeping its current name passes. When contextId matches no row,
 * every same-named context in the workgroup counts as a clash.
 */
using Microsoft.EntityFrameworkCore;
using TaskManager.Common.ReadModel;
using TaskManager.ReadModel.WorkgroupContexts.Views;

namespace TaskManager.ReadModel.WorkgroupContexts;

public class IsWorkgroupContextNameUnique : IAsyncQuery<bool>
{
    private readonly string _name;
    private readonly string _contextId;
    private readonly string _workgroupId;

    public IsWorkgroupContextNameUnique(string name, string contextId, string workgroupId)
    {
        _name = name;
        _contextId = contextId;
        _workgroupId = workgroupId;
    }
    
    public async Task<bool> ExecuteAsync(IMaterializedViewsReadContext dbContext)
    {
        var result = await dbContext.View<WorkgroupContextDetailsView>()
            .Where(c => c.WorkgroupId == _workgroupId && c.Name == _name && c.WorkgroupContextId != _contextId)
            .Select(c => c.WorkgroupContextId)
            .AnyAsync();
            
        // Negated so that true means the name is unique.
        return !result;
    }
}
