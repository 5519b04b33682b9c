using System.Collections.Generic;

namespace TaskManager.Common.Fulltext
{
    /// <summary>
    /// One page of hits; TotalHits counts every match.
    /// </summary>
    public interface IFulltextQueryResult<out TDocumentId>
    {
        IEnumerable<IHit<TDocumentId>> Hits { get; }
        int TotalHits { get; }
    }
}
