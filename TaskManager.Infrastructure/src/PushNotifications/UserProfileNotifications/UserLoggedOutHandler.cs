/*
 * Relays a logged-out message to the user's SignalR clients through the profile notifications hub.
 * The message body is not read; only the profile resolved by the base handler decides who is
 * notified.
 */
using Autofac;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Logging;
using TaskManager.Application;
using TaskManager.Common.Messaging;
using TaskManager.Infrastructure.Messaging;

namespace TaskManager.Infrastructure.PushNotifications.UserProfileNotifications
{
    public class UserLoggedOutHandler : UserScopedMessageHandler<UserLoggedOutMessage>
    {
        private readonly IHubContext<UserProfileNotificationsHub, IUserProfileNotifications> _notificationsHub;

        public UserLoggedOutHandler(ILifetimeScope rootScope, IUserProfilesService profiles, ILoggerFactory loggerFactory,
            IHubContext<UserProfileNotificationsHub, IUserProfileNotifications> notificationsHub) : base(rootScope, profiles, loggerFactory)
        {
            _notificationsHub = notificationsHub;
        }

        protected override void Process(UserProfile userProfile, UserLoggedOutMessage message)
        {
            // The string form of the id's Value both selects the target user's connections and is
            // passed to UserLoggedOut as its argument.
            var userId = userProfile.UserId.Value.ToString();
            _notificationsHub.Clients.User(userId).UserLoggedOut(userId);
        }
    }
}
