/*
 * Sends the current user's issue changes to the full-text index as one message. Changed
 * IssueDetailsView items are reduced to their highest version per ViewId and their Id values
 * queued for indexing, while each deleted view's Id is queued for removal as it stands. More than
 * 50 ids in total switch to a single reindex request.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using TaskManager.Application;
using TaskManager.Common.Messaging;
using TaskManager.Infrastructure.Views;
using TaskManager.Messaging.Abstractions.Bus;
using TaskManager.ReadModel.Issues.Views;

namespace TaskManager.Infrastructure.Synchronization.Effects.MaterializedViews.Observers
{
    public class IssueFulltextSearchObserver: MaterializedViewChangesObserver<IssueDetailsView>
    {
        private readonly UserProfile _userProfile;
        private readonly IPublishMessage _messages;

        public IssueFulltextSearchObserver(
            UserProfile userProfile,
            IPublishMessage messages)
        {
            _userProfile = userProfile;
            _messages = messages;
        }

        protected override void Apply(ViewsChanges<IssueDetailsView> viewsChanges)
        {
            IEnumerable<IssueDetailsView> GetLatestViewsVersions() =>
                viewsChanges.Changed.GroupBy(view => view.ViewId)
                    .Select(viewGroup => viewGroup.OrderByDescending(view => view.Version).First());

            // Sized to the raw changed count, an upper bound, since grouping by ViewId can only
            // shrink the list.
            var viewsToIndex = new List<string>(viewsChanges.Changed.Count());
            foreach (var view in GetLatestViewsVersions())
            {
                viewsToIndex.Add(view.Id);
            }

            var viewsForRemoveFromIndex = new List<string>(viewsChanges.Deleted.Count());
            // Deletions are not grouped, so a view that appears twice among the deletions adds its
            // Id twice.
            foreach (var view in viewsChanges.Deleted)
            {
                viewsForRemoveFromIndex.Add(view.Id);
            }
        
            //Reindex all documents when too much Issues changes, so messages don't exceed the bus limit
            if(viewsToIndex.Count + viewsForRemoveFromIndex.Count > 50)
            {
                // With 40 ids to index and 11 to remove the total is 51, so the per-issue lists
                // are dropped and a full reindex is requested.
                _messages.Publish(new ReindexIssuesMessage(_userProfile.UserId));
            }
            else
            {
                _messages.Publish(new UpdateIssuesIndexMessage(_userProfile.UserId)
                {
                    IssuesToIndex = new ReadOnlyCollection<string>(viewsToIndex),
                    IssuesToRemoveFromIndex = new ReadOnlyCollection<string>(viewsForRemoveFromIndex)
                });
            }
        }
    }
}
