/*
 * Resolves the pending-events dispatcher from the user's lifetime scope and calls it as the scoped
 * job the base class invokes with that scope and profile. Profiles that aren't initialized or
 * whose schema hasn't been upgraded are skipped.
 */
using Autofac;
using Microsoft.Extensions.Logging;
using TaskManager.Application;
using TaskManager.Common.ReadModel;
using TaskManager.Infrastructure.EventsQueue;

namespace TaskManager.Local.Api.Infrastructure
{
    internal class DispatchCurrentUsersPendingEventsHostedService : CurrentUserScopedJobHostedService
    {
        private static readonly Action<ILogger, Exception?> LogDispatchingEvents =
            LoggerMessage.Define(
                LogLevel.Trace,
                new EventId(0, "DispatchingEvents"),
                "Dispatching pending events");

        /// <summary>
        /// Logs under the fixed category "EventsQueue.Dispatch" rather than the type name, and
        /// hands the base a five-second span.
        /// </summary>
        public DispatchCurrentUsersPendingEventsHostedService(ILoggerFactory loggerFactory, IUserProfilesService userProfiles, ILifetimeScope rootScope)
            : base(loggerFactory.CreateLogger("EventsQueue.Dispatch"), userProfiles, rootScope, TimeSpan.FromSeconds(5))
        {
        }

        protected override void ExecuteScopedJob(ILifetimeScope userScope, UserProfile userProfile, CancellationToken cancellationToken)
        {
            // Both conditions must hold, so nothing is resolved or dispatched for a profile that
            // isn't ready.
            if (!userProfile.IsInitialized || !userProfile.HasSchemaUpgraded)
                return;

            var eventsQueueService = userScope.Resolve<IDispatchPendingEvents>();
            LogDispatchingEvents(Logger, null);
            eventsQueueService.Dispatch(cancellationToken);
        }
    }
}
