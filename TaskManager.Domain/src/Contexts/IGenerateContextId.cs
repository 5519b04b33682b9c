using TaskManager.Common;

namespace TaskManager.Domain.Contexts;

/// <summary>
/// Gives the id of a new Context; callers ask for the next one and use it as is.
/// </summary>
public interface IGenerateContextId : IGenerateEntityIdentifier
{
    public Id<Context> GenerateNext();
}
