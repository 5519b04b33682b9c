/*
 * Drains queued checklist-item events after a synchronization and pushes them over SignalR to
 * every connection of the current user, but only when the batch counts as an external change. Each
 * event is dispatched through dynamic to the Broadcast overload matching its runtime type.
 * Creations, checks, unchecks, title changes and deletions are sent at once, while sort-order
 * events only record their issue id. After the loop, the full item order of each recorded issue is
 * read from the issue details view and sent as one list per issue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.SignalR;
using TaskManager.Application;
using TaskManager.Domain.Issues.Checklists.Events;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;
using TaskManager.Infrastructure.DomainEventsObservers.ChecklistItems;
using TaskManager.Infrastructure.Views;
using TaskManager.ReadModel;
using TaskManager.ReadModel.Issues.Views;

namespace TaskManager.Infrastructure.Synchronization.Effects.Checklists
{
    public class ChecklistsEffectsBroadcaster : IBroadcastSynchronizationEffects
    {
        private readonly UserProfile _userProfile;
        /// <summary>
        /// Ids are only added and never removed, so a later Broadcast on the same instance also
        /// resends issues recorded by earlier calls.
        /// </summary>
        private readonly HashSet<string> _issuesWithChecklistSortChanged;
        private readonly IQueryable<IssueDetailsView> _issueDetails;
        private readonly IDequeueChecklistItemsEventsNotification _checklistItemsEventsQueue;
        private readonly ICreateMaterializedViewChangeSource _changeSourceFactory;
        private readonly IHubContext<ChecklistItemsNotificationsHub, IChecklistItemsNotifications> _checklistItemsHub;

        public ChecklistsEffectsBroadcaster(UserProfile userProfile,
            IDequeueChecklistItemsEventsNotification checklistItemsEventsQueue,
            IMaterializedViewsReadContext materializedViewsReadContext,
            IHubContext<ChecklistItemsNotificationsHub, IChecklistItemsNotifications> checklistItemsHub,
            ICreateMaterializedViewChangeSource changeSourceFactory)
        {
            _userProfile = userProfile;
            _checklistItemsEventsQueue = checklistItemsEventsQueue;
            _checklistItemsHub = checklistItemsHub;
            _issueDetails = materializedViewsReadContext.View<IssueDetailsView>();
            _issuesWithChecklistSortChanged = new();
            _changeSourceFactory = changeSourceFactory;
        }

        /// <summary>
        /// This is evaluated on each access and gives a proxy that targets all SignalR connections
        /// registered for the profile's user id.
        /// </summary>
        private IChecklistItemsNotifications Notifications => _checklistItemsHub.Clients.User(_userProfile.UserId.Value);

        public void Broadcast()
        {
            var checklistEvents = GetChecklistEvents();

            // Nothing is sent, and no sort ids are recorded, when there are no events or the batch
            // was not an external change.
            if (!checklistEvents.Any())
            {
                return;
            }
            
            foreach (var @event in checklistEvents)
            {
                // The cast defers the choice of overload to run time; an event that implements
                // IDomainEvent but has no overload of its own reaches the empty IDomainEvent
                // overload and is ignored.
                Broadcast((dynamic)@event);
            }

            // The ids are copied to an array for the Contains filter; two sort events for issue A
            // and one for issue B give ids A and B, and so two notifications.
            var issuesIds = _issuesWithChecklistSortChanged.ToArray();

            foreach (var issue in _issueDetails.Where(x => issuesIds.Contains(x.Id)).ToList())
            {
                // Issues without a checklist item collection send nothing.
                if (issue?.ChecklistItems != null)
                {
                    Notifications.ItemSortOrderChanged(issue.ChecklistItems
                        .Select(x => new ChecklistItem
                        {
                            IssueId = issue.Id.ToString(),
                            Id = x.Id.ToString(),
                            SortOrder = x.SortOrder
                        })
                        .ToArray());
                }
            }
        }

        /// <summary>
        /// The queue is drained completely even when the events are then discarded, so events that
        /// are not an external change are dropped rather than kept.
        /// </summary>
        private IEnumerable<IEvent> GetChecklistEvents()
        {
            LinkedList<IEvent> events = new();

            var changeDetector = _changeSourceFactory.CreateEventBasedChangeSourceBuilder();
            
            while (_checklistItemsEventsQueue.TryDequeue(out var @event))
            {
                changeDetector.Append(@event);
                
                events.AddLast(@event);
            }

            // The builder judges the whole batch, not each event on its own.
            if (!changeDetector.ChangeSource.IsExternalChange)
            {
                return [];
            }
            
            return events;
        }

        /// <summary>
        /// Fallback for events with no specific overload.
        /// </summary>
        private void Broadcast(IDomainEvent @event)
        {
        }

        private void Broadcast(ChecklistItemCreatedV1 checklistItemCreated)
        {
            Notifications.ItemCreated(new ChecklistItem
            {
                IssueId = checklistItemCreated.IssueId.ToString(),
                Id = checklistItemCreated.Id.ToString(),
                Title = checklistItemCreated.Title,
                IsChecked = checklistItemCreated.IsChecked,
                SortOrder = checklistItemCreated.SortOrder
            });
        }

        /// <summary>
        /// Check and uncheck notifications carry only the ids and the flag, leaving title and sort
        /// order unset.
        /// </summary>
        private void Broadcast(ChecklistItemCheckedV1 checklistItemChecked)
        {
            Notifications.ItemChecked(new ChecklistItem
            {
                IssueId = checklistItemChecked.IssueId.ToString(),
                Id = checklistItemChecked.Id.ToString(),
                IsChecked = checklistItemChecked.IsChecked
            });
        }

        private void Broadcast(ChecklistItemSortOrderSetV1 sortOrderSet)
        {
            // Deferred: the issue's complete order is sent once, after all events are processed.
            _issuesWithChecklistSortChanged.Add(sortOrderSet.IssueId);
        }

        private void Broadcast(ChecklistItemTitleChangedV1 checklistItemTitleChanged)
        {
            Notifications.ItemTitleChanged(new ChecklistItem
            {
                IssueId = checklistItemTitleChanged.IssueId.ToString(),
                Id = checklistItemTitleChanged.Id.ToString(),
                Title = checklistItemTitleChanged.Title
            });
        }

        private void Broadcast(ChecklistItemUncheckedV1 checklistItemUnchecked)
        {
            Notifications.ItemUnchecked(new ChecklistItem
            {
                IssueId = checklistItemUnchecked.IssueId.ToString(),
                Id = checklistItemUnchecked.Id.ToString(),
                IsChecked = checklistItemUnchecked.IsChecked
            });
        }

        private void Broadcast(ChecklistItemDeletedV1 checklistItemDeleted)
        {
            Notifications.ItemDeleted(new ChecklistItem
            {
                IssueId = checklistItemDeleted.IssueId.ToString(),
                Id = checklistItemDeleted.Id.ToString()
            });
        }
    }
}
