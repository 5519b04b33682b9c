namespace TaskManager.Infrastructure.Fulltext.Search;

/// <summary>
/// Marks a full-text query parser, whatever its query type; the DI scan looks for it.
/// </summary>
public interface IParseFullTextQuery
{
}
