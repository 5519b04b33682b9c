namespace TaskManager.Common.Fulltext;

/// <summary>
/// One page of hits of a full-text query; TotalHits counts every match.
/// </summary>
public interface IFulltextQueryResult<out TDocumentId>
{
    IEnumerable<IHit<TDocumentId>> Hits { get; }
    int TotalHits { get; }
}
