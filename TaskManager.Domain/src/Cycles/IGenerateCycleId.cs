using TaskManager.Common;

namespace TaskManager.Domain.Cycles;

/// <summary>
/// Gives the id of a new Cycle; callers ask for the next one and use it as is.
/// </summary>
public interface IGenerateCycleId : IGenerateEntityIdentifier
{
    public Id<Cycle> GenerateNext();
}
