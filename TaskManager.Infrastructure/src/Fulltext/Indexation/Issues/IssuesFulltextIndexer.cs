using Lucene.Net.Documents;
using Lucene.Net.Index;
using TaskManager.Common.Fulltext;
using TaskManager.ReadModel.Issues.Views;

namespace TaskManager.Infrastructure.Fulltext.Indexation.Issues;

/// <summary>
///     Indexes <see cref="IssueDetailsView" /> instances.
/// </summary>
public class IssuesFulltextIndexer : FulltextIndexer, IIssuesFulltextIndexer
{
    private readonly IIssueDetailsDocumentTransformer _documentTransformer;

    public IssuesFulltextIndexer(IIssueDetailsDocumentTransformer documentTransformer,
        IEnumerable<IndexWriter> documentWriters) : base(documentWriters)
    {
        _documentTransformer = documentTransformer;
    }

    /// <summary>
    ///     Synchronously indexes only specified indexable documents.
    /// </summary>
    /// <param name="entities">A set of entities to index.</param>
    public void Index(IEnumerable<IssueDetailsView> entities)
    {
        // Deleted views are removed rather than reindexed, so a soft-deleted issue drops out of
        // search.
        var toRemoveFromIndex = new List<IssueDetailsView>();
        var toAddOrUpdateInIndex = new List<IssueDetailsView>();

        foreach (var entity in entities)
        {
            if (entity.IsDeleted)
                toRemoveFromIndex.Add(entity);
            else
                toAddOrUpdateInIndex.Add(entity);
        }

        // Deletes run before the upsert; an entity appearing both deleted and live in one batch
        // therefore ends indexed.
        Delete(toRemoveFromIndex);

        // Each document is keyed by its "id" term, so indexing an existing id replaces the old
        // document instead of duplicating it.
        Index(document => new Term("id", document.Get("id")),
            toAddOrUpdateInIndex.Select(_documentTransformer.Transform).ToList());
    }

    /// <summary>
    ///     Asynchronously indexes only specified indexable documents.
    /// </summary>
    /// <param name="issues">A set of entities to index.</param>
    public Task IndexAsync(IEnumerable<IssueDetailsView> issues)
    {
        // Runs the synchronous path on the thread pool; the enumerable is read on that thread, not
        // the caller's.
        return Task.Run(() => { Index(issues); });
    }

    public void Delete(IEnumerable<IssueDetailsView> entities)
    {
        Delete(entities.Select(x => new Term("id", _documentTransformer.GetDocumentId(x))).ToList());
    }
}
