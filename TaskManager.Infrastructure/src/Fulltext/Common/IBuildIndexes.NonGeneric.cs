namespace TaskManager.Infrastructure.Fulltext.Common;

/// <summary>
/// Marks a builder of full-text indexes, whatever its entity type; the DI scan looks for it.
/// </summary>
public interface IBuildIndexes
{
}
