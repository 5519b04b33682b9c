/*
 * Resolves the invitations dispatcher from the user's lifetime scope and runs it as the scoped job
 * the base class invokes with that scope and profile. It does nothing for a profile that isn't
 * initialized or whose schema hasn't been upgraded.
 */
using Autofac;
using Microsoft.Extensions.Logging;
using TaskManager.Application;
using TaskManager.Common.ReadModel;
using TaskManager.Infrastructure.EventsQueue;

namespace TaskManager.Local.Api.Infrastructure
{
    internal class DispatchCurrentUsersInvitationsHostedService : CurrentUserScopedJobHostedService
    {
        private static readonly Action<ILogger, Exception?> LogDispatchingUsersInvitations =
            LoggerMessage.Define(
                LogLevel.Trace,
                new EventId(0, "DispatchingUsersInvitations"),
                "Dispatching pending users invitations");

        /// <summary>
        /// The base receives a category logger for this type and a three-second span, where the
        /// pending-events job passes five seconds.
        /// </summary>
        public DispatchCurrentUsersInvitationsHostedService(ILoggerFactory loggerFactory,
            IUserProfilesService userProfiles, ILifetimeScope rootScope)
            : base(loggerFactory.CreateLogger<DispatchCurrentUsersInvitationsHostedService>(),
                userProfiles, rootScope, TimeSpan.FromSeconds(3))
        {
        }

        protected override void ExecuteScopedJob(ILifetimeScope userScope, UserProfile userProfile, CancellationToken cancellationToken)
        {
            // Both conditions must hold before anything is resolved from the user's scope.
            if (!userProfile.IsInitialized || !userProfile.HasSchemaUpgraded)
                return;

            var eventsQueueService = userScope.Resolve<IDispatchUsersInvitations>();
            LogDispatchingUsersInvitations(Logger, null);
            // Wait(cancellationToken) blocks until the dispatch task ends. It throws
            // OperationCanceledException if the token is cancelled first, and a fault from the
            // task surfaces wrapped in an AggregateException.
            eventsQueueService.Dispatch(cancellationToken).Wait(cancellationToken);
        }
    }
}
