/*
 * Produces the sequence of Lucene IndexWriter instances for the entity type TEntity.
 */
using System.Collections.Generic;
using Lucene.Net.Index;

namespace TaskManager.Infrastructure.Fulltext.Indexation;

public interface ICreateDocumentWriters<TEntity>
{
    IEnumerable<IndexWriter> Create();
}
