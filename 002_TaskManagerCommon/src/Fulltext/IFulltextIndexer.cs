namespace TaskManager.Common.Fulltext;

/// <summary>
/// Writes documents to a full-text index; disposing it releases the index writers.
/// </summary>
public interface IFulltextIndexer : IDisposable
{
}
