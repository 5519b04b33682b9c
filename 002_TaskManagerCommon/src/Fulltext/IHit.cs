namespace TaskManager.Common.Fulltext;

/// <summary>
/// One document found by a full-text query, with its relevance score.
/// </summary>
public interface IHit<out TDocumentId>
{
    decimal Score { get; }
    TDocumentId DocumentId { get; }
}
