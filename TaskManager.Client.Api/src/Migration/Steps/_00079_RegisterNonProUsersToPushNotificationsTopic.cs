/*
 * Publishes a RegisterUserAsNonProForPushNotificationsMessage for the profile's user. It does so
 * only in the Gateway application and only when the user has no active pro entitlement. Migrate
 * opens a user scope, resolves the message bus and the read model from it, and queries the
 * entitlement. It then either returns or publishes.
 */
using Autofac;
using TaskManager.Application;
using TaskManager.Common.Messaging;
using TaskManager.Common.ReadModel;
using TaskManager.Infrastructure.DI;
using TaskManager.Messaging.Abstractions.Bus;
using TaskManager.ReadModel.UserEntitlements;

namespace TaskManager.Client.Api.Migration.Steps
{
    using Common = TaskManager.Common;

    public class _00079_RegisterNonProUsersToPushNotificationsTopic : IMigrationStep
    {
        private readonly ILifetimeScope _rootScope;
        private readonly UserProfile _userProfile;
        public _00079_RegisterNonProUsersToPushNotificationsTopic(ILifetimeScope rootScope, UserProfile userProfile)
        {
            _rootScope = rootScope;
            _userProfile = userProfile;
        }

        public void Migrate(ApplicationInfo applicationInfo)
        {
            // In any other application the step ends before a scope is opened, so it has no effect
            // there.
            if (applicationInfo.Name != Common.PingApplications.Gateway)
            {
                return;
            }
            
            using var scope = GetUserScope(_userProfile);

            var messageBus = scope.Resolve<IPublishMessage>();
            var readModel = scope.Resolve<IReadModel>();

            // .Result blocks until the entitlement query completes, so the decision below is made
            // synchronously.
            var userHasProAccess = readModel.Query(new HasUserActiveProEntitlementQuery(_userProfile.UserId)).Result;

            if (userHasProAccess)
            {
                return;
            }

            messageBus.Publish(new RegisterUserAsNonProForPushNotificationsMessage(_userProfile.UserId));
        }

        private ILifetimeScope GetUserScope(UserProfile profile)
        {
            return _rootScope.BeginUserLifetimeScope(profile);
        }
    }
}
