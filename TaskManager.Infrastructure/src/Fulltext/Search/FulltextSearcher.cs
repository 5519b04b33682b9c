/*
 * Runs a fulltext query over every existing index returned by the entity's index builder and
 * returns one page of hits. On a pool thread it opens a reader for each index that exists and
 * combines them into one MultiReader. It then asks the query parser and filter builder for the
 * Lucene query and filter, collects enough top results to cover the page, and maps each stored
 * document to a typed id. Checksum IO failures surface through the returned task as
 * CorruptIndexException.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Lucene.Net.Analysis;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.Search;
using Lucene.Net.Util;
using Microsoft.Extensions.Logging;
using TaskManager.Common.Fulltext;
using TaskManager.Infrastructure.Fulltext.Common;
using TaskManager.Infrastructure.Fulltext.Indexation;
using TaskManager.ReadModel.Contacts.Fulltext;

namespace TaskManager.Infrastructure.Fulltext.Search
{
    public class FulltextSearcher<TEntity, TQuery> : IFulltextSearcher<TEntity, TQuery> where TQuery : IFulltextQuery
    {
        private readonly ICreateDocumentDirectory _directoryFactory;
        private readonly IBuildIndexes<TEntity> _indexesBuilder;
        private readonly IParseFullTextQuery<TQuery> _queryParser;
        private readonly IBuildFilter<TQuery> _filterBuilder;
        private readonly ILogger _logger;

        public FulltextSearcher(
            ICreateDocumentDirectory directoryFactory,
            IBuildIndexes<TEntity> indexesBuilder,
            IParseFullTextQuery<TQuery> queryParser,
            IBuildFilter<TQuery> filterBuilder,
            ILoggerFactory loggerFactory)
        {
            _directoryFactory = directoryFactory;
            _indexesBuilder = indexesBuilder;
            _queryParser = queryParser;
            _filterBuilder = filterBuilder;
            _logger = loggerFactory.CreateLogger("Fulltext.Search.Lucene");
        }

        public Task<IFulltextQueryResult<TDocumentId>> QueryAsync<TDocumentId>(TQuery fulltextQuery)
        {
            return Task.Run(() =>
            {
                try
                {
                    // Indexes whose directory holds no index yet are skipped rather than failing,
                    // so the search runs over only the indexes that exist.
                    var indexReaders = _indexesBuilder.Build()
                        .ToList()
                        .Select(x =>
                        {
                            var directory = _directoryFactory.Create(x);
                            if (!DirectoryReader.IndexExists(directory))
                            {
                                return null;
                            }
                            return DirectoryReader.Open(directory);
                        })
                        .Where(x => x != null)
                        .ToArray();

                    var pageIndex = fulltextQuery.PageIndex;
                    var pageSize = fulltextQuery.PageSize;

                    // Disposing a MultiReader built this way also closes the directory readers it
                    // wraps.
                    using (IndexReader reader = new MultiReader(indexReaders))
                    {
                        var luceneQuery = _queryParser.Parse(fulltextQuery);
                        var filter = _filterBuilder.Build(fulltextQuery);

                        var searcher = new IndexSearcher(reader);
                        Log.ExecutingQuery(_logger, luceneQuery, filter);
                        // Lucene returns only the top n results, so n covers every page up to and
                        // including this one. For example, pageIndex 2 with pageSize 10 fetches
                        // the top 30, and the Skip below keeps results 21 to 30. A null filter
                        // from the builder means no filtering.
                        var docs = searcher.Search(luceneQuery, filter, (pageIndex + 1) * pageSize);

                        var otherDocs = docs.ScoreDocs.Skip(pageIndex * pageSize);

                        var hits = new System.Collections.Generic.List<IHit<TDocumentId>>();

                        foreach (var scoreDoc in otherDocs)
                        {
                            var doc = searcher.Doc(scoreDoc.Doc);
                            var hit = GetDocumentHit<TDocumentId>(doc, scoreDoc.Score);
                            // Documents without an id, or without a type when one is needed, are
                            // left out. A page can then hold fewer than pageSize hits while
                            // TotalHits still counts them.
                            if (hit != null)
                            {
                                hits.Add(hit);
                            }
                        }

                        return (IFulltextQueryResult<TDocumentId>)new FulltextQueryResult<TDocumentId>(docs.TotalHits, hits);
                    }
                }
                catch (System.IO.IOException e) when (e.Message.Contains("checksum failed"))
                {
                    // Translate checksum failures into CorruptIndexException.
                    throw new Lucene.Net.Index.CorruptIndexException(e.Message, e);
                }
            });
        }

        /// <summary>
        /// Returns null when the stored document or its id field is missing.
        /// </summary>
        private DocumentHit<TDocumentId> GetDocumentHit<TDocumentId>(Document doc, float score)
        {
            var id = doc?.GetField("id");
            if (id == null)
            {
                return null;
            }

            var documentId = id.GetStringValue();

            // A typed id needs a public parameterless constructor for Activator.CreateInstance.
            // The float score is converted to decimal.
            if (typeof(IDocumentIdWithType).IsAssignableFrom(typeof(TDocumentId)))
            {
                // Document ids that carry a type are built from both the "id"
                // and the "type" fields of the indexed document.
                var type = doc?.GetField("type");
                if (type == null)
                {
                    return null;
                }

                var documentType = type.GetStringValue();

                var docIdWithType = (IDocumentIdWithType) Activator.CreateInstance(typeof(TDocumentId));
                docIdWithType.Id = documentId;
                docIdWithType.Type = documentType;

                return new DocumentHit<TDocumentId>((decimal) score, (TDocumentId) docIdWithType);
            }

            // Other id types come from Convert.ChangeType on the stored string, e.g. "42" becomes
            // 42 for an int id. This throws if the target type does not support that conversion.
            var documentIdReference = (TDocumentId) Convert.ChangeType(documentId, typeof(TDocumentId));
            return new DocumentHit<TDocumentId>((decimal) score, documentIdReference);
        }

        /// <summary>
        /// Holds a cached LoggerMessage delegate for query logging at Trace level.
        /// </summary>
        private static class Log
        {
            private static readonly LogLevel _executingQueryLoggingLevel = LogLevel.Trace;

            private static readonly Action<ILogger, string, string, Exception> _executingQueryMessage =
                LoggerMessage.Define<string, string>(
                    _executingQueryLoggingLevel,
                    new EventId(0, nameof(ExecutingQuery)),
                    "Fulltext search" + Environment.NewLine +
                    "query: {query}" + Environment.NewLine +
                    "filter: {filter}");

            public static void ExecutingQuery(ILogger logger, Query query, Filter filter)
            {
                // The level check avoids turning the query and filter into strings when Trace
                // logging is off. A null filter is logged as empty text.
                if (logger.IsEnabled(_executingQueryLoggingLevel))
                {
                    _executingQueryMessage(logger, query?.ToString() ?? "", filter?.ToString() ?? "", null);
                }
            }
        }
    }
}
