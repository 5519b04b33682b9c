/*
 * Exposes a SignalR hub for synchronization status notifications, tracking connections through the
 * base hub and the injected trackers.
 */
using Microsoft.AspNetCore.Authorization;
using TaskManager.Infrastructure.Net.SignalR;

namespace TaskManager.Infrastructure.Synchronization
{
    /// <summary>
    /// Only clients authenticated through the scheme named here can connect.
    /// </summary>
    [Authorize(AuthenticationSchemes = "SignalR.Authentication")]
    public class SynchronizationNotificationsHub : ConnectionsTrackingHub<ISynchronizationStatusNotifications>
    {
        public SynchronizationNotificationsHub(
            ITrackSignalRConnections signalRConnectionsTracker,
            IUserSignalrConnections connections)
            : base(signalRConnectionsTracker, connections)
        {
        }
    }
}
