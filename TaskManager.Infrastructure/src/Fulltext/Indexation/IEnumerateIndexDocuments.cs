/*
 * Pages through index documents, each a map from field name to IndexDocumentField, selected by
 * page index and page size.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TaskManager.Infrastructure.Fulltext.Indexation;

public interface IEnumerateIndexDocuments<T>
{
    Task<IEnumerable<IDictionary<string, IndexDocumentField>>> Enumerate(int pageIndex, int pageSize);
}
