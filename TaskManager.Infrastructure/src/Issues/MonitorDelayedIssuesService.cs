/*
 * Reactivates issues whose time-based delay has passed, for each logged-in user whose schema is
 * upgraded. Per user it opens a lifetime scope with a nested background scope, wrapped by
 * DelayedIssuesScope, which resolves the read model, dispatcher, repository and user clock. That
 * scope is disposed at the end of the user's iteration. The read model lists the user's issue ids
 * with a delay date, each issue is loaded, and qualifying ones get an ActivateIssueAfterDelay
 * command sent synchronously.
 */
using System;
using System.Linq;
using System.Threading;
using Autofac;
using Microsoft.Extensions.Logging;
using TaskManager.Application;
using TaskManager.Application.Issues;
using TaskManager.Common;
using TaskManager.Common.Date;
using TaskManager.Common.ReadModel;
using TaskManager.Domain;
using TaskManager.EventSourcing.Commands;
using TaskManager.Extensions.Logging;
using TaskManager.Infrastructure.DI;
using TaskManager.ReadModel.Issues;

namespace TaskManager.Infrastructure.Issues;

public class MonitorDelayedIssuesService : IMonitorDelayedIssues
{
	private readonly IUserProfilesService _profilesService;
	private readonly ILifetimeScope _serviceScope;
	private readonly ILogger _logger;

	public MonitorDelayedIssuesService(ILoggerFactory loggerFactory, IUserProfilesService profilesService, ILifetimeScope serviceScope)
	{
		_profilesService = profilesService;
		_serviceScope = serviceScope;

		_logger = loggerFactory.CreateLogger(nameof(MonitorDelayedIssuesService));
	}

	public void Monitor(CancellationToken cancellationToken)
	{
		foreach (UserProfile userProfile in _profilesService.GetLoggedInUsers())
		{
			if (userProfile.HasSchemaUpgraded == false)
				continue;

			using var scopeLogger = _logger.BeginScope(new EntityLogState<Id<Domain.Users.User>>(userProfile.UserId));

			using IDelayedIssuesScope scope = CreateScope(userProfile);
			IReadModel readModel = scope.GetReadModel();
			IDispatchCommand commands = scope.GetCommandsDispatcher();
			IHandleUserLocalTime userTimeService = scope.GetUserTimeService();

			var delayedIssueIds = readModel.Query(new IssuesWithDelayDateListQuery(userProfile.UserId.Value)).ToList();

			// A user with no delayed issues skips resolving the repository, and the using
			// declarations still dispose the scope when the iteration continues.
			if (delayedIssueIds.Any() == false)
				continue;

			IIssuesRepository issuesRepository = scope.GetIssuesRepository();

			foreach (string issueId in delayedIssueIds)
			{
				var issue = issuesRepository.GetById(issueId);
				// The clock is read per issue in the user's local time, so the outdated check
				// compares against the user's now.
				var userNow = userTimeService.LocalNow;

				// All four conditions must hold: a delay exists, it is outdated at the user's
				// local now, it is time-based (which supplies DelayTo), and the issue is assigned
				// to this user; other delayed issues are left unchanged.
				if (issue.Delay != null && issue.Delay.IsOutdated(userNow) && issue.Delay is TimeBasedDelay timeDelay && issue.AssigneeId == userProfile.UserId)
				{
					// Waiting with the token throws OperationCanceledException if cancellation
					// arrives while the command is still being sent.
					commands.SendAsync(new ActivateIssueAfterDelay
					{
						IssueId = issue.Id,
						EditorId = userProfile.UserId,
						DelayDeadline = timeDelay.DelayTo
					}).Wait(cancellationToken);
				}

				// Cancellation is checked after each issue and returns from the whole method,
				// skipping any remaining users.
				if (cancellationToken.IsCancellationRequested)
					return;
			}
		}
	}

	private class DelayedIssuesScope : IDelayedIssuesScope
	{
		private readonly ILifetimeScope _scope;
		private readonly IDisposable _loggerScope;

		public DelayedIssuesScope(ILifetimeScope scope, UserProfile profile, ILoggerFactory loggerFactory)
		{
			_scope = scope;

			_loggerScope = loggerFactory
				.CreateLogger("DelayedIssuesScope")
				.BeginUserScope(profile != null ? (string)profile.UserId : null, profile?.InstanceId);
		}

		public void Dispose()
		{
			// The logger scope is closed before the lifetime scope is disposed.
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

		public IIssuesRepository GetIssuesRepository()
		{
			return _scope.Resolve<IIssuesRepository>();
		}

		public IHandleUserLocalTime GetUserTimeService()
		{
			return _scope.Resolve<IHandleUserLocalTime>();
		}
	}

	private IDelayedIssuesScope CreateScope(UserProfile profile)
	{
		var userScope = _serviceScope.BeginUserLifetimeScope("ping:delayed-issues-monitor", profile);

		var backgroundScope = userScope.BeginBackgroundServiceScope();

		var loggerFactory = _serviceScope.Resolve<ILoggerFactory>();

		return new DelayedIssuesScope(backgroundScope, profile, loggerFactory);
	}
}
