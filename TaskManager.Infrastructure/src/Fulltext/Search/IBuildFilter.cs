/*
 * Typed builder that turns a TQuery into a Lucene Filter.
 */
using Lucene.Net.Search;
using TaskManager.Extensions;

namespace TaskManager.Infrastructure.Fulltext.Search;

public interface IBuildFilter<TQuery> : IBuildFilter
{
    Filter Build(TQuery query);
}
