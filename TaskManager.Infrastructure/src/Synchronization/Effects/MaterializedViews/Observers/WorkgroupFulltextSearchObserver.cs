/*
 * Keeps the contacts full-text index in step with workgroup views by writing the changes directly
 * through an indexer created for the current user, instead of publishing a bus message.
 */
using System.Collections.Generic;
using System.Linq;
using TaskManager.Application;
using TaskManager.Infrastructure.Fulltext.Indexation.Contacts;
using TaskManager.Infrastructure.Views;
using TaskManager.ReadModel.Workgroups.Views;

namespace TaskManager.Infrastructure.Synchronization.Effects.MaterializedViews.Observers
{
    public class WorkgroupFulltextSearchObserver: MaterializedViewChangesObserver<WorkgroupView>
    {
        private readonly UserProfile _userProfile;
        private readonly ICreateContactsFulltextIndexer _indexerFactory;

        public WorkgroupFulltextSearchObserver(
            UserProfile userProfile,
            ICreateContactsFulltextIndexer indexerFactory)
        {
            _userProfile = userProfile;
            _indexerFactory = indexerFactory;
        }

        protected override void Apply(ViewsChanges<WorkgroupView> viewsChanges)
        {
            // The indexer is disposed when the block ends, after both Index and Delete have been
            // called.
            using (var indexer = _indexerFactory.CreateForUser(_userProfile))
            {
                // Both lists hold only the highest Version per ViewId and are filled before either
                // indexer call runs.
                var viewsToIndex = new List<WorkgroupView>(GetLatestViewsVersions(viewsChanges.Changed));
                var viewsForDelete = new List<WorkgroupView>(GetLatestViewsVersions(viewsChanges.Deleted));
                indexer.Index(viewsToIndex);
                indexer.Delete(viewsForDelete);
            }

            // As in the other observers, one view changed several times in a batch, say versions
            // 1, 3 and 2, is handled once, using version 3.
            IEnumerable<WorkgroupView> GetLatestViewsVersions(IEnumerable<WorkgroupView> views) =>
                views.GroupBy(view => view.ViewId)
                    .Select(viewGroup => viewGroup.OrderByDescending(view => view.Version).First());
        }
    }
}
