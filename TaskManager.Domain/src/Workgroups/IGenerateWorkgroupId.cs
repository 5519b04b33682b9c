using TaskManager.Common;

namespace TaskManager.Domain.Workgroups;

/// <summary>
/// Gives the id of a new Workgroup; callers ask for the next one and use it as is.
/// </summary>
public interface IGenerateWorkgroupId : IGenerateEntityIdentifier
{
    public Id<Workgroup> GenerateNext();
}
