/*
 * A typed SignalR hub through which checklist-item notifications reach clients; it adds no methods
 * and passes the connections tracker and per-user connection registry to ConnectionsTrackingHub.
 */
using Microsoft.AspNetCore.SignalR;
using TaskManager.Infrastructure.DomainEventsObservers.ChecklistItems;
using TaskManager.Infrastructure.Net.SignalR;

namespace TaskManager.Infrastructure.Synchronization.Effects.Checklists
{
    public class ChecklistItemsNotificationsHub : ConnectionsTrackingHub<IChecklistItemsNotifications>
    {
        public ChecklistItemsNotificationsHub(
            ITrackSignalRConnections signalRConnectionsTracker,
            IUserSignalrConnections connections) 
            : base(signalRConnectionsTracker, connections)
        {
        }
    }
}
