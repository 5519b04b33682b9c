/*
 * Immutable page of search hits. TotalHits counts all matching documents, so it can exceed the
 * number of items in Hits.
 */
using System.Collections.Generic;
using TaskManager.Common.Fulltext;

namespace TaskManager.Infrastructure.Fulltext.Search
{
    public class FulltextQueryResult<TDocumentId> : IFulltextQueryResult<TDocumentId>
    {
        public FulltextQueryResult(int totalHits, IEnumerable<IHit<TDocumentId>> hits)
        {
            TotalHits = totalHits;
            Hits = hits;
        }

        public IEnumerable<IHit<TDocumentId>> Hits { get; }
        public int TotalHits { get; }
    }
}
