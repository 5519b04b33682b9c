namespace TaskManager.Infrastructure.Fulltext.Search;

/// <summary>
/// Marks a search filter builder, whatever its query type; the DI scan looks for it.
/// </summary>
public interface IBuildFilter
{
}
