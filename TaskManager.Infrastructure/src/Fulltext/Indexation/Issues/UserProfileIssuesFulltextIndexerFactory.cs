/*
 * Supplies issue indexers from the per-user base factory and wraps each in a pooled wrapper. The
 * wrapper forwards indexing, deletes and DeleteAll to the inner indexer. Its Dispose is empty, so
 * disposing it leaves the inner indexer undisposed.
 */
using Autofac;
using TaskManager.Common.Fulltext;
using TaskManager.ReadModel.Issues.Views;

namespace TaskManager.Infrastructure.Fulltext.Indexation.Issues;

public class UserProfileIssuesFulltextIndexerFactory :
    UserProfileFulltextIndexerFactory<IssueDetailsView, IIssuesFulltextIndexer>, ICreateIssueFulltextIndexer,
    IDestroyIssueFulltextIndexer
{
    public UserProfileIssuesFulltextIndexerFactory(ILifetimeScope parentScope) : base(parentScope)
    {
    }

    protected override IIssuesFulltextIndexer PooledIndexer(IIssuesFulltextIndexer indexer)
    {
        return new PooledIssueFulltextIndexer(indexer);
    }

    private class PooledIssueFulltextIndexer : IIssuesFulltextIndexer
    {
        private readonly IIssuesFulltextIndexer _inner;

        public PooledIssueFulltextIndexer(IIssuesFulltextIndexer inner)
        {
            _inner = inner;
        }

        /// <summary>
        /// Leaves the inner indexer untouched, so the same inner instance can sit behind further
        /// wrappers.
        /// </summary>
        public void Dispose()
        {
        }

        public void Index(IEnumerable<IssueDetailsView> entities)
        {
            _inner.Index(entities);
        }

        /// <summary>
        /// Returns the inner task as it is, so its completion and any fault reach the caller.
        /// </summary>
        public Task IndexAsync(IEnumerable<IssueDetailsView> issues)
        {
            return _inner.IndexAsync(issues);
        }

        public void Delete(IEnumerable<IssueDetailsView> entities)
        {
            _inner.Delete(entities);
        }

        public void DeleteAll()
        {
            _inner.DeleteAll();
        }
    }
}
