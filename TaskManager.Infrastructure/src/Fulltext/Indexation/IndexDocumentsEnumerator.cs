/*
 * Reads all indexes from the builder through one MultiReader and returns one page of documents,
 * each flattened into a map from field name to field. The directory factory turns each built index
 * into a Lucene directory, indexes that do not exist yet are skipped, and the read runs on the
 * thread pool so callers can await it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.Store;
using Directory = Lucene.Net.Store.Directory;
using Lucene.Net.Search;

using TaskManager.Infrastructure.Fulltext.Common;

namespace TaskManager.Infrastructure.Fulltext.Indexation
{
	public class IndexDocumentsEnumerator<T> : IEnumerateIndexDocuments<T>
	{
		private readonly ICreateDocumentDirectory _directoryFactory;
		private readonly IBuildIndexes<T> _indexesBuilder;

		public IndexDocumentsEnumerator(
			ICreateDocumentDirectory directoryFactory,
			IBuildIndexes<T> indexesBuilder)
		{
			_directoryFactory = directoryFactory;
			_indexesBuilder = indexesBuilder;
		}

		/// <summary>
		/// Pages are zero-based. For page 2 of size 10 the top 30 hits are fetched and the first 20
		/// skipped.
		/// </summary>
		public Task<IEnumerable<IDictionary<string, IndexDocumentField>>> Enumerate(int pageIndex, int pageSize)
		{
			return Task.Run(() =>
			{
				var subIndexReaders = _indexesBuilder.Build()
					.ToList()
					.Select(x =>
					{
						Directory directory = _directoryFactory.Create(x);
						// Indexes that were never written are left out instead of failing the
						// open.
						if (!DirectoryReader.IndexExists(directory))
						{
							return default;
						}

						return DirectoryReader.Open(directory);
					})
					.Where(x => null != x)
					.ToArray();

				// Disposing the MultiReader also closes the sub-readers opened above.
				using (IndexReader readers = new MultiReader(subIndexReaders))
				{
					var query = new MatchAllDocsQuery();

					var searcher = new IndexSearcher(readers);

					// This is the end of the page, not its start: page 0 of size 10 fetches 10
					// hits and skips none, so the whole page is read in one search.
					var start = (pageIndex + 1) * pageSize;
					// Index order keeps paging stable without scoring.
					TopFieldDocs docs = searcher.Search(query, start, Sort.INDEXORDER);
					var result = new List<IDictionary<string, IndexDocumentField>>();

					foreach (ScoreDoc scoreDoc in docs.ScoreDocs.Skip(pageIndex * pageSize))
					{
						Document document = searcher.Doc(scoreDoc.Doc);

						var fields = new Dictionary<string, IndexDocumentField>();
						// Fields with the same name are grouped so each name is added only once.
						// The values are joined with commas, and the stored flag and value type
						// come from the first field in the group.
						foreach (IGrouping<string, IIndexableField> documentFields in document.Fields.GroupBy(x => x.Name))
						{
							fields.Add(
								documentFields.Key,
								new IndexDocumentField
								{
									Value = string.Join(",", document.GetValues(documentFields.Key)),
									Stored = documentFields.First().IndexableFieldType.IsStored,
									ValueType = documentFields.First().IndexableFieldType.DocValueType.ToString()
								});
						}

						result.Add(fields);
					}

					// The list is fully built before the readers are disposed, so callers never
					// touch a closed index.
					return result.AsEnumerable();
				}
			});
		}
	}
}
