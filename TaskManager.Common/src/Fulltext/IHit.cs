namespace TaskManager.Common.Fulltext
{
    /// <summary>
    /// Score is a decimal. The interface is covariant in the document id type.
    /// </summary>
    public interface IHit<out TDocumentId>
    {
        decimal Score { get; }
        TDocumentId DocumentId { get; }
    }
}
