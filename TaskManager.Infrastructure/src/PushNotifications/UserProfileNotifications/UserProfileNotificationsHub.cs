/*
 * Declares the SignalR hub for user-profile notifications. It accepts only connections
 * authenticated with the SignalR scheme and hands connection tracking to its base hub.
 */
using Microsoft.AspNetCore.Authorization;
using TaskManager.Infrastructure.Net.SignalR;

namespace TaskManager.Infrastructure.PushNotifications.UserProfileNotifications
{
    [Authorize(AuthenticationSchemes = SignalRAuthentication.Scheme)]
    public class UserProfileNotificationsHub : ConnectionsTrackingHub<IUserProfileNotifications>
    {
        public UserProfileNotificationsHub(ITrackSignalRConnections signalRConnectionsTracker, IUserSignalrConnections connections)
            : base(signalRConnectionsTracker, connections)
        {
        }
    }
}
