using System.Collections.Generic;
using System.Linq;
using TaskManager.Application;
using TaskManager.Common.Messaging;
using TaskManager.Domain.Issues;
using TaskManager.Infrastructure.DomainEventsObservers;
using TaskManager.Infrastructure.Views;
using TaskManager.Messaging.Abstractions.Bus;
using TaskManager.ReadModel.Issues.Views;

namespace TaskManager.Infrastructure.Synchronization.Effects.MaterializedViews.Observers
{
    public class IssuesListItemChangesObserver: MaterializedViewChangesObserver<IssueListsAssignationsView>
    {
        private readonly UserProfile _userProfile;
        private readonly IPublishMessage _messages;
        private readonly ITrackIssueTransferBetweenLists _issueTransferBetweenListsTracker;

        public IssuesListItemChangesObserver(
            UserProfile userProfile,
            IPublishMessage messages,
            ITrackIssueTransferBetweenLists issueTransferBetweenListsTracker)
        {
            _userProfile = userProfile;
            _messages = messages;
            _issueTransferBetweenListsTracker = issueTransferBetweenListsTracker;
        }

        protected override void Apply(ViewsChanges<IssueListsAssignationsView> viewsChanges)
        {
            // Changes with no external origin publish nothing.
            if (!viewsChanges.HasExternalChanges)
            {
                return;
            }

            if (viewsChanges.Changed.Any() || viewsChanges.Deleted.Any())
            {
                var issueFromChangedListIds = new HashSet<string>();
                var changesInList = new List<KeyValuePair<string, string>>();

                //When a issue is moved from one list to another, the GotoList method raises two events:
                //"RemovedFromList" and "AddedInList". That two events lead to two inserts, one for each list,
                //in the current relational table. With the same Id for item-list relationship as primary key,
                //the old list name of the item is updated for the new one. So, the old list name is lost.
                //For this reason, we order the updates by version and just processes the last one.
                //
                //Group changes by List and Issue and get the last version
                foreach (var view in viewsChanges.Changed
                        .Where(x => !string.IsNullOrWhiteSpace(x.ListName))
                        .GroupBy(x => new {x.IssueId, x.ListName})
                        .Select(x => x.OrderByDescending(a => a.Version).First())
                        .ToList())
                {
                    changesInList.Add(
                        new KeyValuePair<string, string>(view.ListName, view.IssueId)
                    );
                    issueFromChangedListIds.Add(view.IssueId);
                }
            
                //When an item is removed from an list, a event is raised and a entry is inserted in the Item.Lists
                //view with ListName empty. But, when an item is removed becouse is moved to another list,
                //the IssueRemoveFromListView event finds nothing, because the IssueAddedInView event is 
                //processed later, and the row is not in the database yet. That is the reason for add all 
                //items members of removed lists in this synh event. If the item was added in another list,
                //the update created for its is ignored, since we already update it using this 
                //IssueRemoveFromListView event.
                foreach (var view in viewsChanges.Deleted)
                {
                    // An issue already reported from a changed list is not added again from the
                    // deletions.
                    if (!issueFromChangedListIds.Contains(view.IssueId))
                    {
                        changesInList.Add(
                            new KeyValuePair<string, string>(view.ListName, view.IssueId)
                        );
                        issueFromChangedListIds.Add(view.IssueId);
                    }
                }

                // Lists recorded by the transfer tracker as having lost issues are added to the
                // notified names; entries with an empty key are dropped.
                var issuesIdsInRemovedList = _issueTransferBetweenListsTracker.GetIssuesRemovedFromLists()
                    .Where(x => !string.IsNullOrEmpty(x.Key))
                    .ToDictionary(
                        x => x.Key,
                        x => x.Value.Select(v => v.Value).ToList());

                // Only list names go into the message; the issue ids collected above are used
                // solely to avoid duplicates.
                var listNames = changesInList.Select(x => x.Key)
                    .GroupBy(x => x)
                    .Select(x => x.Key)
                    .Union(issuesIdsInRemovedList.Keys)
                    .Distinct();

                _messages.Publish(new IssuesListsChangedMessage(
                        userId: _userProfile.UserId,
                        listNames: listNames,
                        editorsDeviceIds: viewsChanges.EditorsDeviceIds));
            }
        }
    }
}
