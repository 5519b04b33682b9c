/*
 * Returns null for any query, so searches using it are not filtered.
 */
using Lucene.Net.Search;

namespace TaskManager.Infrastructure.Fulltext.Search
{
    public class DefaultFilterBuilder<TQuery> : IBuildFilter<TQuery>
    {
        public Filter Build(TQuery query)
        {
            return null;
        }
    }
}
