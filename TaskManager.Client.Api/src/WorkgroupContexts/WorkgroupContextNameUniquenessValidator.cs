/*
 * Answers the application layer's synchronous question of whether a context name is unique within
 * a workgroup, using the read model.
 */
using TaskManager.Application.WorkgroupContexts;
using TaskManager.Common;
using TaskManager.Common.ReadModel;
using TaskManager.Domain.Workgroups;
using TaskManager.Domain.WorkgroupContexts;
using TaskManager.ReadModel.WorkgroupContexts;

namespace TaskManager.Client.Api.WorkgroupContexts;

public class WorkgroupContextNameUniquenessValidator(IReadModel readModel)
    : ICheckWorkgroupContextNameUniqueness
{
    public bool CheckIsUnique(string contextName, Id<WorkgroupContext> contextId, Id<Workgroup> workgroupId)
    {
        // .Result blocks the calling thread until IsWorkgroupContextNameUnique completes. A failed
        // query surfaces as an AggregateException.
        return readModel.Query(new IsWorkgroupContextNameUnique(
            contextName,
            contextId,
            workgroupId)).Result;
    }
}
