/*
 * Wraps a query so that each index segment's hits are scored by a CustomOrderQueryScoreProvider
 * created for that segment's reader context, instead of by the sub-query's plain score.
 */
using Lucene.Net.Index;
using Lucene.Net.Queries;
using Lucene.Net.Search;

namespace TaskManager.Infrastructure.Fulltext.Search.Contacts
{
    public class CustomOrderQuery : CustomScoreQuery
    {
        public CustomOrderQuery(Query subQuery) : base(subQuery)
        {
        }

        protected override CustomScoreProvider GetCustomScoreProvider(Lucene.Net.Index.AtomicReaderContext context)
        {
            return new CustomOrderQueryScoreProvider(context);
        }
    }
}
