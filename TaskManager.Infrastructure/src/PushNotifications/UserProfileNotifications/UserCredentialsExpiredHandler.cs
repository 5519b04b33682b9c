/*
 * On a credentials-expired message, tells the user's SignalR clients that their credentials
 * expired. It then rebroadcasts the synchronization status through services resolved from a
 * per-user scope.
 */
using Autofac;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Logging;
using TaskManager.Application;
using TaskManager.Common.Messaging;
using TaskManager.Infrastructure.Messaging;
using TaskManager.Infrastructure.Remoting;
using TaskManager.Infrastructure.Synchronization;

namespace TaskManager.Infrastructure.PushNotifications.UserProfileNotifications
{
    public class UserCredentialsExpiredHandler : UserScopedMessageHandler<UserCredentialsExpiredMessage>
    {
        private readonly IHubContext<UserProfileNotificationsHub, IUserProfileNotifications> _notificationsHub;

        public UserCredentialsExpiredHandler(ILifetimeScope rootScope, IUserProfilesService profiles, ILoggerFactory loggerFactory,
            IHubContext<UserProfileNotificationsHub, IUserProfileNotifications> notificationsHub) : base(rootScope, profiles, loggerFactory)
        {
            _notificationsHub = notificationsHub;
        }

        protected override void Process(UserProfile userProfile, UserCredentialsExpiredMessage message)
        {
            var userId = userProfile.UserId.Value.ToString();
            _notificationsHub.Clients.User(userId).CredentialsExpired(userId);

            // The user scope is disposed when Process returns, so nothing resolved from it may be
            // kept past this call.
            using var scope = GetUserScope(userProfile);
            var synchronizationStatusBroadcaster = scope.Resolve<IBroadcastSynchronizationStatus>();
            var monitor = scope.Resolve<IMonitorRemoteEventsServer>();
            // Waits synchronously on the monitor. An unknown (null) state counts as online here,
            // whereas the availability handler reports it as offline.
            var isOnline = monitor.IsOnline().Result.GetValueOrDefault(true);
            // Always false here, so the broadcaster is never told that only the remote tokens
            // expired.
            var isOnlyRemoteTokensExpired = false;
            synchronizationStatusBroadcaster.Broadcast(isOnline, isOnlyRemoteTokensExpired);
        }
    }
}
