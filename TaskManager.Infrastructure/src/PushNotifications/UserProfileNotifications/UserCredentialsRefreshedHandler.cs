/*
 * Forwards a credentials-refreshed message to the user's SignalR clients as a CredentialsRefreshed
 * call that carries the user id; the message's own contents are not read.
 */
using Autofac;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Logging;
using TaskManager.Application;
using TaskManager.Common.Messaging;
using TaskManager.Infrastructure.Messaging;

namespace TaskManager.Infrastructure.PushNotifications.UserProfileNotifications
{
    public class UserCredentialsRefreshedHandler : UserScopedMessageHandler<UserCredentialsRefreshedMessage>
    {
        private readonly IHubContext<UserProfileNotificationsHub, IUserProfileNotifications> _notificationsHub;

        public UserCredentialsRefreshedHandler(ILifetimeScope rootScope, IUserProfilesService profiles, ILoggerFactory loggerFactory,
            IHubContext<UserProfileNotificationsHub, IUserProfileNotifications> notificationsHub) : base(rootScope, profiles, loggerFactory)
        {
            _notificationsHub = notificationsHub;
        }

        protected override void Process(UserProfile userProfile, UserCredentialsRefreshedMessage message)
        {
            // Converts UserId itself to a string, not UserId.Value as the logged-out and expired
            // handlers do. The string used here therefore comes from the UserId type's own
            // ToString, both for addressing clients and as the payload.
            var userId = userProfile.UserId.ToString();
            _notificationsHub.Clients.User(userId).CredentialsRefreshed(userId);
        }
    }
}
