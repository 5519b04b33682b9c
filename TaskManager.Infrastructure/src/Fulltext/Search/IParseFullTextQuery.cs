/*
 * Typed parser that turns a TQuery into a Lucene Query.
 */
using Lucene.Net.Search;
using TaskManager.Extensions;

namespace TaskManager.Infrastructure.Fulltext.Search
{
    public interface IParseFullTextQuery<TQuery> : IParseFullTextQuery
    {
        Query Parse(TQuery query);
    }
}
