/*
 * Turns a batch of collaborator view changes into one full-text index message for the current
 * user. Views are first reduced to their highest version per ViewId. Deleted ones go to the
 * removal list, and changed ones go to indexing unless they are converted, in which case they are
 * removed instead. Large batches are replaced by a single full reindex request.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using TaskManager.Application;
using TaskManager.Common.Messaging;
using TaskManager.Infrastructure.Views;
using TaskManager.Messaging.Abstractions.Bus;
using TaskManager.ReadModel.Collaborators.Views;

namespace TaskManager.Infrastructure.Synchronization.Effects.MaterializedViews.Observers
{
    public class CollaboratorFulltextSearchObserver: MaterializedViewChangesObserver<CollaboratorViewItem>
    {
        private readonly UserProfile _userProfile;
        private readonly IPublishMessage _messages;

        public CollaboratorFulltextSearchObserver(
            UserProfile userProfile,
            IPublishMessage messages)
        {
            _userProfile = userProfile;
            _messages = messages;
        }

        protected override void Apply(ViewsChanges<CollaboratorViewItem> viewsChanges)
        {
            var viewsToIndex = new List<string>();
            var viewsForRemoveFromIndex = new List<string>(
                GetLatestViewsVersions(viewsChanges.Deleted)
                .Select(x => x.CollaboratorId));

            // A converted collaborator is taken out of the index even though its view still
            // exists.
            foreach (var view in GetLatestViewsVersions(viewsChanges.Changed))
            {
                if (!view.IsConverted)
                {
                    viewsToIndex.Add(view.CollaboratorId);
                }
                else
                {
                    viewsForRemoveFromIndex.Add(view.CollaboratorId);
                }
            }
        
            //Reindex all documents when too much Collaborators changes, so messages don't exceed the bus limit
            if(viewsToIndex.Count + viewsForRemoveFromIndex.Count > 50)
            {
                // The cutoff counts both lists: 30 to index plus 21 to remove is 51 and takes this
                // branch, while exactly 50 still goes out as an update.
                _messages.Publish(new ReindexCollaboratorsMessage(_userProfile.UserId));
            }
            else
            {
                // An empty batch still reaches here and publishes an update with two empty
                // collections.
                _messages.Publish(new UpdateCollaboratorsIndexMessage(_userProfile.UserId)
                {
                    CollaboratorsToIndex = new ReadOnlyCollection<string>(viewsToIndex),
                    CollaboratorsToRemoveFromIndex = new ReadOnlyCollection<string>(viewsForRemoveFromIndex)
                });
            }

            // Grouping by ViewId and ordering by descending Version picks version 3 out of
            // versions 1, 3 and 2 of one view.
            IEnumerable<CollaboratorViewItem> GetLatestViewsVersions(IEnumerable<CollaboratorViewItem> views) =>
                views.GroupBy(view => view.ViewId)
                    .Select(viewGroup => viewGroup.OrderByDescending(view => view.Version).First());
        }
    }
}
