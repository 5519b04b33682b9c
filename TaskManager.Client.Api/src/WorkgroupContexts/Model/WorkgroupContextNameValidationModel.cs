/*
 * Request body for the uniqueness check; ContextId is optional and is passed as given to the
 * uniqueness query.
 */
using TaskManager.Common;
using TaskManager.Domain.WorkgroupContexts;

namespace TaskManager.Client.Api.WorkgroupContexts.Model;

public class WorkgroupContextNameValidationModel
{
    public string Name { get; set; } = default!;

    public Id<WorkgroupContext>? ContextId { get; set; }
}
