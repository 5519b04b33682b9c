/*
 * Carries the search text and the page index and size for a full-text issue search under the
 * IFulltextQuery contract; the values are fixed at construction and exposed read-only.
 */
using TaskManager.Common.Fulltext;
using TaskManager.Common.ReadModel;
using TaskManager.ReadModel.Issues.Views;

namespace TaskManager.ReadModel.Issues
{
    public class IssuesFulltextQuery: IFulltextQuery
    {
        public IssuesFulltextQuery(string queryText, int pageIndex, int pageSize)
        {
            QueryText = queryText;
            PageIndex = pageIndex;
            PageSize = pageSize;
        }

        public string QueryText { get; }
        public int PageIndex { get; }
        public int PageSize { get; }
    }
}
