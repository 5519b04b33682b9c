/*
 * Typed transformer that turns one TEntity into a Lucene Document.
 */
using Lucene.Net.Documents;

namespace TaskManager.Infrastructure.Fulltext.Indexation
{
    public interface ITransformDocument<TEntity> : ITransformDocument
    {
        Document Transform(TEntity document);
    }
}
