/*
 * Maps an IFulltextIndex to the Lucene.Net store Directory that holds its documents.
 */
using Lucene.Net.Store;
using Directory = Lucene.Net.Store.Directory;
using TaskManager.Infrastructure.Fulltext.Indexation;

namespace TaskManager.Infrastructure.Fulltext.Common;

public interface ICreateDocumentDirectory
{
    Directory Create(IFulltextIndex index);
}
