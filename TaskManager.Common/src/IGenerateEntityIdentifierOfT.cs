namespace TaskManager.Common;

/// <summary>
/// Generates the next id of an entity of type T.
/// </summary>
public interface IGenerateEntityIdentifier<T> : IGenerateEntityIdentifier
{
    Id<T> GenerateNext();
}
