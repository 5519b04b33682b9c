namespace TaskManager.Common.Fulltext
{
    /// <summary>
    /// Text and page of a full-text search.
    /// </summary>
    public interface IFulltextQuery
    {
        string QueryText { get; }
        int PageIndex { get; }
        int PageSize { get; }
    }
}
