/*
 * SignalR hub whose clients are typed by IAttachmentsUploadQueueNotifications; it admits only
 * callers authenticated with the "SignalR.Authentication" scheme and delegates all connection
 * tracking to ConnectionsTrackingHub.
 */
using Microsoft.AspNetCore.Authorization;
using TaskManager.Infrastructure.Net.SignalR;

namespace TaskManager.Infrastructure.PushNotifications.AttachmentsUploadQueue
{
    [Authorize(AuthenticationSchemes = "SignalR.Authentication")]
    public class AttachmentsUploadQueueNotificationsHub : ConnectionsTrackingHub<IAttachmentsUploadQueueNotifications>
    {
        public AttachmentsUploadQueueNotificationsHub(ITrackSignalRConnections signalRConnectionsTracker, IUserSignalrConnections connections)
            : base(signalRConnectionsTracker, connections)
        {
        }
    }
}
