/*
 * Repeats due cyclic issues for every logged-in user whose schema has been upgraded. For each such
 * user it opens a logging scope and a per-user dependency scope. From that scope it takes the read
 * model, the command dispatcher and the user's local time. It queries the cyclic issues due at
 * that time and sends one RepeatCyclicIssue command per issue, waiting for each before sending the
 * next. Cancellation is checked between users and after each command, so the run stops at those
 * points.
 */
using Autofac;
using Microsoft.Extensions.Logging;
using System;
using TaskManager.Application;
using TaskManager.Application.Issues;
using TaskManager.EventSourcing.Commands;
using TaskManager.Extensions.Logging;
using TaskManager.Infrastructure.DI;
using TaskManager.ReadModel.Issues;
using System.Threading;
using TaskManager.Common.Date;
using TaskManager.Common.ReadModel;
using TaskManager.Domain.Users;
using System.Linq;

namespace TaskManager.Infrastructure.Cycles
{
    public class CyclicIssuesRepetitionService : IRepeatCyclicIssues
    {
        private readonly IUserProfilesService _profilesService;
        private readonly ILifetimeScope _serviceScope;
        private readonly ILogger _logger;

        public CyclicIssuesRepetitionService(ILoggerFactory loggerFactory,
            IUserProfilesService profilesService,
            ILifetimeScope serviceScope)
        {
            _profilesService = profilesService;
            _serviceScope = serviceScope;
            _logger = loggerFactory.CreateLogger(nameof(CyclicIssuesRepetitionService));
        }

        public void Repeat(CancellationToken cancellationToken)
        {
            // Users without an upgraded schema are skipped without opening any scope.
            foreach (UserProfile profile in _profilesService.GetLoggedInUsers())
            {
                if(cancellationToken.IsCancellationRequested)
                    break;

                if (!profile.HasSchemaUpgraded)
                    continue;

                using (_logger.BeginUserScope(profile.UserId, profile.InstanceId))
                using (IIssuesRepetitionScope scope = CreateCycleRepetitionScope(profile))
                {
                    IReadModel readModel = scope.GetReadModel();
                    IDispatchCommand commandsDispatcher = scope.GetCommandsDispatcher();
                    // The repetition date is the user's local time, not the server's clock.
                    DateTime currentUserDate = scope.GetUserTimeService().LocalNow;

                    var repeatableIssues = readModel
                        .Query(new CyclicIssuesListQuery(currentUserDate, profile.UserId))
                        .ToList();

                    foreach (var issue in repeatableIssues)
                    {
                        commandsDispatcher.SendAsync(new RepeatCyclicIssue
                            {
                                CycleId = issue.CycleId,
                                IssueId = issue.IssueId,
                                EditorId = profile.UserId,
                                RepetitionDate = DateTime.SpecifyKind(
                                   currentUserDate,
                                   DateTimeKind.Unspecified)
                            })
                            .Wait(cancellationToken);

                        if (cancellationToken.IsCancellationRequested)
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Resolves the lifetime scope from the injected scope, then begins a user lifetime scope
        /// tagged for issues repetition with the profile and a background-service scope inside it.
        /// The logger factory comes from the resolved scope.
        /// </summary>
        private IIssuesRepetitionScope CreateCycleRepetitionScope(UserProfile profile)
        {
            var backgroundServiceScope = _serviceScope.Resolve<ILifetimeScope>();

            return new IssuesRepetitionScope(
                        backgroundServiceScope
                            .BeginUserLifetimeScope("ping:issues-repetition:user-profile", profile)
                            .BeginBackgroundServiceScope(),
                        profile,
                        backgroundServiceScope.Resolve<ILoggerFactory>());
        }

        /// <summary>
        /// Wraps one per-user lifetime scope and a logging scope so a single Dispose ends both. All
        /// services it hands out are resolved from that lifetime scope.
        /// </summary>
        private class IssuesRepetitionScope : IIssuesRepetitionScope
        {
            private readonly ILifetimeScope _scope;
            private readonly IDisposable _loggerScope;

            public IssuesRepetitionScope(ILifetimeScope scope,
                                        UserProfile profile,
                                        ILoggerFactory loggerFactory)
            {
                _scope = scope;
                var logger = loggerFactory.CreateLogger(nameof(IssuesRepetitionScope));
                // The profile is read with null checks, so a null profile gives a logging scope
                // with null user and instance ids.
                _loggerScope = logger.BeginUserScope(profile?.UserId, profile?.InstanceId);
            }

            public void Dispose()
            {
                // The logging scope is closed before the lifetime scope is disposed.
                _loggerScope?.Dispose();
                _scope.Dispose();
            }

            public IReadModel GetReadModel()
            {
                return _scope.Resolve<IReadModel>();
            }

            public IDispatchCommand GetCommandsDispatcher()
            {
                return _scope.Resolve<IDispatchCommand>();
            }

            public ICyclesRepository GetCyclesRepository()
            {
                return _scope.Resolve<ICyclesRepository>();
            }

            public IIssuesRepository GetIssuesRepository()
            {
                return _scope.Resolve<IIssuesRepository>();
            }

            public IHandleUserLocalTime GetUserTimeService()
            {
                return _scope.Resolve<IHandleUserLocalTime>();
            }
        }
    }
}
