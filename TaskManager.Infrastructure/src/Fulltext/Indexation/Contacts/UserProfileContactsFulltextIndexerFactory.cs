/*
 * Supplies contacts indexers from the per-user base factory and wraps each one it returns in a
 * pooled wrapper. The wrapper forwards every indexing and delete call unchanged to the inner
 * indexer. Its Dispose does nothing, so a caller that disposes the wrapper leaves the inner
 * indexer undisposed.
 */
using Autofac;
using TaskManager.Common.Fulltext;
using TaskManager.ReadModel.Collaborators.Views;
using TaskManager.ReadModel.Contacts;
using TaskManager.ReadModel.Workgroups.Views;

namespace TaskManager.Infrastructure.Fulltext.Indexation.Contacts;

public class UserProfileContactsFulltextIndexerFactory :
    UserProfileFulltextIndexerFactory<IContact, IContactsFulltextIndexer>, ICreateContactsFulltextIndexer,
    IDestroyContactsFulltextIndexer
{
    public UserProfileContactsFulltextIndexerFactory(ILifetimeScope parentScope) : base(parentScope)
    {
    }

    protected override IContactsFulltextIndexer PooledIndexer(IContactsFulltextIndexer indexer)
    {
        return new PooledContactsFulltextIndexer(indexer);
    }

    /// <summary>
    /// Holds no state beyond the inner indexer, so several wrappers around one indexer behave the
    /// same.
    /// </summary>
    private class PooledContactsFulltextIndexer : IContactsFulltextIndexer
    {
        private readonly IContactsFulltextIndexer _inner;

        public PooledContactsFulltextIndexer(IContactsFulltextIndexer inner)
        {
            _inner = inner;
        }

        /// <summary>
        /// Disposing only the wrapper never reaches the inner indexer; ending the inner indexer's
        /// lifetime has to go through that object itself.
        /// </summary>
        public void Dispose()
        {
        }

        public void Index(IEnumerable<WorkgroupView> workgroups)
        {
            _inner.Index(workgroups);
        }

        public Task IndexAsync(IEnumerable<WorkgroupView> workgroups)
        {
            return _inner.IndexAsync(workgroups);
        }

        public void Delete(IEnumerable<WorkgroupView> workgroups)
        {
            _inner.Delete(workgroups);
        }

        public void Index(IEnumerable<CollaboratorViewItem> collaborators)
        {
            _inner.Index(collaborators);
        }

        public Task IndexAsync(IEnumerable<CollaboratorViewItem> collaborators)
        {
            return _inner.IndexAsync(collaborators);
        }

        public void DeleteAllCollaborators()
        {
            _inner.DeleteAllCollaborators();
        }

        public void DeleteAllWorkgroups()
        {
            _inner.DeleteAllWorkgroups();
        }

        public void Delete(IEnumerable<CollaboratorViewItem> collaborators)
        {
            _inner.Delete(collaborators);
        }
    }
}
