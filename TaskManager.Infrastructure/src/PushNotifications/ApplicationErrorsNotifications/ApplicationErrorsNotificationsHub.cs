/*
 * SignalR hub whose clients are typed by IApplicationErrorNotification; it admits only callers
 * authenticated with the "SignalR.Authentication" scheme and leaves connection tracking to
 * ConnectionsTrackingHub, passing both services straight through.
 */
using Microsoft.AspNetCore.Authorization;
using TaskManager.Infrastructure.Net.SignalR;

namespace TaskManager.Infrastructure.PushNotifications.ApplicationErrorsNotifications
{
    [Authorize(AuthenticationSchemes = "SignalR.Authentication")]
    public class ApplicationErrorsNotificationsHub : ConnectionsTrackingHub<IApplicationErrorNotification>
    {
        public ApplicationErrorsNotificationsHub(ITrackSignalRConnections signalRConnectionsTracker, IUserSignalrConnections connections)
            : base(signalRConnectionsTracker, connections)
        {
        }
    }
}
