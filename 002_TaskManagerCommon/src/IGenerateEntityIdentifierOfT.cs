namespace TaskManager.Common;

/// <summary>
/// Generates the next id for entities of type T.
/// </summary>
public interface IGenerateEntityIdentifier<T> : IGenerateEntityIdentifier
{
    Id<T> GenerateNext();
}
