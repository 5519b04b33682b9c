namespace TaskManager.Common.Fulltext;

/// <summary>
/// A full-text query: the text to look for and the page of hits wanted.
/// </summary>
public interface IFulltextQuery
{
    string QueryText { get; }
    int PageIndex { get; }
    int PageSize { get; }
}
