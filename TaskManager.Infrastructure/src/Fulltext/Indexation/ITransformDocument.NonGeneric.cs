namespace TaskManager.Infrastructure.Fulltext.Indexation;

/// <summary>
/// Marks a document transformer, whatever its entity type; the DI scan looks for it.
/// </summary>
public interface ITransformDocument
{
}
