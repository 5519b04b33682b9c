/*
 * Sends the synchronization status to the profile's user over the notifications hub when the
 * online state is known or can be inferred.
 */
using Microsoft.AspNetCore.SignalR;
using TaskManager.Application;

namespace TaskManager.Infrastructure.Synchronization
{
    public class SynchronizationStatusBroadcaster : IBroadcastSynchronizationStatus
    {
        private readonly IHubContext<SynchronizationNotificationsHub, ISynchronizationStatusNotifications> _hubContext;
        private readonly UserProfile _userProfile;

        public SynchronizationStatusBroadcaster(IHubContext<SynchronizationNotificationsHub, ISynchronizationStatusNotifications> hubContext, UserProfile userProfile)
        {
            _hubContext = hubContext;
            _userProfile = userProfile;
        }

        /// <summary>
        /// An unknown online state becomes false when credentials are missing or the app version is
        /// old. For example, null, false, false sends IsOnline false, while null, true, false sends
        /// nothing.
        /// </summary>
        public void Broadcast(bool? isServerOnline, bool userHasCredentials, bool userHasOldAppVersion = false)
        {
            if ((!userHasCredentials || userHasOldAppVersion) && isServerOnline is null)
            {
                isServerOnline = false;
            }

            if (isServerOnline.HasValue)
            {
                var status = new SynchronizationStatus
                {
                    IsOnline = isServerOnline.Value,
                    HasCredentials = userHasCredentials,
                    HasOldAppVersion = userHasOldAppVersion
                };
                
                // Targets every connection of the profile's user, addressed by the user id value
                // as a string.
                _hubContext.Clients.User(_userProfile.UserId.Value.ToString()).StatusChanged(status);
            }
        }
    }
}
