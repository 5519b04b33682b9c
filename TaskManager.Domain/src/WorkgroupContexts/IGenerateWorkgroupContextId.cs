using TaskManager.Common;

namespace TaskManager.Domain.WorkgroupContexts;

/// <summary>
/// Gives the id of a new WorkgroupContext; callers ask for the next one and use it as is.
/// </summary>
public interface IGenerateWorkgroupContextId : IGenerateEntityIdentifier
{
    public Id<WorkgroupContext> GenerateNext();
}
