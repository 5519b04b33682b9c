/*
 * Immutable search hit that pairs a document id with its relevance score, both fixed at
 * construction.
 */
using TaskManager.Common.Fulltext;

namespace TaskManager.Infrastructure.Fulltext.Search
{
    public class DocumentHit<TDocumentId> : IHit<TDocumentId>
    {
        public DocumentHit(decimal score, TDocumentId documentId)
        {
            Score = score;
            DocumentId = documentId;
        }

        public decimal Score { get; }
        public TDocumentId DocumentId { get; }
    }
}
