/*
 * Exposes a read-only GET that returns one page of the documents produced for issue detail views,
 * each document as a map from field name to index field. Paging defaults to the first page of 10
 * and is passed to the enumerator unchanged, with no range checks here.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using TaskManager.Infrastructure.Fulltext.Indexation;
using TaskManager.ReadModel.Issues.Views;

namespace TaskManager.Client.Api.Fulltext.Indexation
{
    [Route("fulltext/indexes/issues")]

    public class IssuesIndexController
    {
        private readonly IEnumerateIndexDocuments<IssueDetailsView> _documentsEnumerator;

        public IssuesIndexController(IEnumerateIndexDocuments<IssueDetailsView> documentsEnumerator)
        {
            _documentsEnumerator = documentsEnumerator;
        }

        [HttpGet("documents")]
        public Task<IEnumerable<IDictionary<string, IndexDocumentField>>> GetIndexDocuments(
            int pageIndex = 0,
            int pageSize = 10)
        {
            return _documentsEnumerator.Enumerate(pageIndex, pageSize);
        }
    }
}
