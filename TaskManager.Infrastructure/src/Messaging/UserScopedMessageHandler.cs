/*
 * Base class for handlers of messages that carry a user id. The untyped Process casts the message,
 * loads that user's profile and hands both to the subclass's typed Process. When no profile
 * exists, the message is dropped with a debug log. Subclasses can open a per-user child container
 * scope from the root scope.
 */
using Autofac;
using Microsoft.Extensions.Logging;
using TaskManager.Application;
using TaskManager.Common.Messaging;
using TaskManager.Messaging.Abstractions.Handlers;
using TaskManager.Infrastructure.DI;

namespace TaskManager.Infrastructure.Messaging
{
    //
    // Will process a message that has been published to a user profile inbox
    //
    public abstract class UserScopedMessageHandler<T> : IMessageHandler<T> where T: IUserScopedMessage
    {
        protected readonly ILifetimeScope _rootScope;
        private readonly IUserProfilesService _profiles;
        private readonly ILogger _logger;

        protected UserScopedMessageHandler(ILifetimeScope rootScope, IUserProfilesService profiles, ILoggerFactory loggerFactory)
        {
            _rootScope = rootScope;
            _profiles = profiles;
            _logger = loggerFactory.CreateLogger("UserScopedMessageHandle");
        }

        protected abstract void Process(UserProfile userProfile, T message);

        public void Process(object message)
        {
            // Throws InvalidCastException when the message is not a T.
            var msg = (T)message;

            var userProfile = _profiles.GetByUserId(msg.UserId);
            if (userProfile == null)
            {
                _logger.LogDebug("Cannot find user profile with id: {userId}, ignoring", msg.UserId);
                return;
            }

            Process(userProfile, msg);
        }

        protected ILifetimeScope GetUserScope(UserProfile profile)
        {
            // The returned scope is disposable and is not tracked here, so the caller disposes it.
            return _rootScope.BeginUserLifetimeScope(profile);
        }
    }
}
