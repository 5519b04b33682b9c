/*
 * Runs one lifecycle check cycle across users. It fetches issues grouped by user id, resolves each
 * user's profile, and skips users with no profile or a schema that is not upgraded. For each
 * remaining user it opens a child DI scope. In that scope it dispatches a command that moves an
 * issue's lifecycle to the next stage, but only for issues not yet checked on the user's current
 * local day. After each dispatch it records the cycle time as the issue's new check date, so later
 * cycles that day skip it. The nested scope wrapper owns the per-user DI and logging scopes, and
 * the Log class holds the prebuilt logging delegates.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using Autofac;
using Microsoft.Extensions.Logging;
using TaskManager.Application;
using TaskManager.Application.Issues;
using TaskManager.Common;
using TaskManager.Common.Date;
using TaskManager.EventSourcing.Commands;
using TaskManager.Extensions.Logging;
using TaskManager.Infrastructure.DI;
using ILifetimeScope = Autofac.ILifetimeScope;

namespace TaskManager.Infrastructure.Issues.Lifecycle
{
  public class MonitorIssuesLifecyclesService : IMonitorIssuesLifecycles
  {
    private readonly IUserProfilesService _profilesService;
    private readonly ILogger _logger;
    private readonly ILifetimeScope _serviceScope;
    /// <summary>
    /// Supplies the per-user issue lists for a cycle and stores each issue's last check time.
    /// </summary>
    private readonly IMonitorIssuesLifecyclesDataService _monitorData;

    public MonitorIssuesLifecyclesService(IUserProfilesService profilesService,
                                          ILoggerFactory loggerFactory,
                                          ILifetimeScope serviceScope,
                                          IMonitorIssuesLifecyclesDataService monitorData)
    {
      _profilesService = profilesService;
      _logger = loggerFactory.CreateLogger("MonitorIssuesLifecyclesService");
      _serviceScope = serviceScope;
      _monitorData = monitorData;
    }

    /// <summary>
    /// The lastCheckUtc argument is not read; freshness is judged per issue from each issue's own
    /// stored check date.
    /// </summary>
    public void Monitor(CancellationToken cancellationToken, DateTime? lastCheckUtc)
    {
      // Captured once, so every issue in the cycle is fetched, compared and stamped against the
      // same instant.
      var cycleTimeUtc = ApplicationTime.UtcNow;
      var data = _monitorData.GetIssues(cycleTimeUtc);

      foreach (var userId in data.Keys)
      {
        // A key with no profile is logged and skipped; the keys are cast to Id<User>.
        var userProfile = _profilesService.GetByUserId((Id<Domain.Users.User>)userId);

        if (userProfile is null)
        {
          Log.NoUserProfileFound(_logger, userId);
          continue;
        }

        Log.CheckingUserIssues(_logger, userProfile.UserId);

        // Users whose schema is not upgraded are skipped before any scope is opened, so no
        // commands run for them.
        if (userProfile.HasSchemaUpgraded == false)
        {
          continue;
        }

        // The using declarations dispose at the end of each loop iteration, including the
        // iteration that continues on an empty list.
        using var _ = _logger.BeginScope(new { userId = userProfile.UserId });

        // One child DI scope per user, so resolved services carry that user's profile.
        using var scope = CreateScope(userProfile);

        // Indexed by the profile's UserId, not the loop key. Materialized once because it is
        // enumerated for the log, the emptiness check and the loop.
        var issuesToCheck = data[userProfile.UserId].ToList();

        Log.IssuesToCheck(_logger,
                          userProfile.UserId,
                          issuesToCheck.Select(x => x.IssueId));

        var commandDispatcher = scope.GetCommandsDispatcher();
        var localTimeService = scope.GetUserLocalTimeHandler();

        // The user's current local time, so "today" below means the user's calendar day.
        var checkDate = localTimeService.AdjustToLocalTime(cycleTimeUtc);

        // Null means never checked, which counts as due. Otherwise local calendar dates are
        // compared: last check 23:30 and now 00:10 the next local day gives a difference of 1, so
        // the issue is due. Last check 01:00 and now 08:00 the same day gives 0, so it is skipped.
        // A stored time later than the cycle gives a negative difference, so it is also skipped.
        bool IsFirstIssueCheckToday(DateTime? issueLastCheckUtc)
        {
          if (issueLastCheckUtc.HasValue == false)
          {
            return true;
          }

          var lastIssueCheck = localTimeService.AdjustToLocalTime(issueLastCheckUtc.Value);
          return (checkDate.Date - lastIssueCheck.Date).Days > 0;
        }

        if (issuesToCheck.Any() == false)
        {
          Log.NoIssuesToCheck(_logger);
          continue;
        }

        foreach (var issue in issuesToCheck)
        {
          if (IsFirstIssueCheckToday(issue.LastCheckDate))
          {
            Log.DispatchingCommandToCheckIssue(_logger, issue.IssueId);
            // The asynchronous dispatch is blocked on with Wait(cancellationToken). If the command
            // throws, or the token cancels during the wait, an exception leaves Monitor before the
            // check date is saved, so the issue stays due. RequestedAt is a fresh timestamp, not
            // the cycle time.
            commandDispatcher.SendAsync(new MoveIssueLifecycleToNextStage(true)
                                   {
                                     EditorId = userProfile.UserId,
                                     IssueId = (Id<Domain.Issues.Issue>)issue.IssueId,
                                     RequestedAt = ApplicationTime.UtcNow
                                   })
                             .Wait(cancellationToken);
            // Stores the cycle time rather than the dispatch time, keeping one consistent stamp
            // per cycle.
            _monitorData.UpdateCheckDateForIssue(userProfile.UserId, issue.IssueId, cycleTimeUtc);

            // Cancellation is checked only after a dispatch; skipped issues never check the token.
            if (cancellationToken.IsCancellationRequested)
            {
              Log.CancellationRequested(_logger);
              return;
            }
          }
          else
          {
            // Conditional method: the call and its arguments vanish unless EXTENDED_LOGGING is
            // defined.
            Log.AlreadyCheckedToday(_logger, issue.IssueId, userProfile.UserId, issue.LastCheckDate);
          }
        }
      }
    }

    /// <summary>
    /// The child scope is tagged and given the user-scoped and background-service registrations for
    /// this profile. The logger factory comes from the parent scope.
    /// </summary>
    private IIssuesLifecycleMonitorScope CreateScope(UserProfile profile)
    {
      var childScope = _serviceScope.BeginLifetimeScope("ping:issues-lifecycles-monitor",
                                                        scopedBuilder =>
                                                        {
                                                          scopedBuilder.SetupUserScopeServices(profile);
                                                          scopedBuilder.SetupBackgroundServiceServices();
                                                        });
      return new IssuesLifecycleMonitorScope(childScope, profile, _serviceScope.Resolve<ILoggerFactory>());
    }

    /// <summary>
    /// Owns the child lifetime scope and a user logging scope. Dispose ends the logging scope
    /// before the lifetime scope.
    /// </summary>
    private class IssuesLifecycleMonitorScope : IIssuesLifecycleMonitorScope
    {
      private readonly ILifetimeScope _scope;

      private readonly IDisposable _loggerScope;

      public IssuesLifecycleMonitorScope(ILifetimeScope lifetimeScope,
                                         UserProfile profile,
                                         ILoggerFactory loggerFactory)
      {
        _scope = lifetimeScope;

        // The null-conditional operators pass null user and instance values when the profile is
        // null.
        _loggerScope = loggerFactory.CreateLogger("IssuesLifecycleMonitorScope")
                                    .BeginUserScope(profile?.UserId.Value, profile?.InstanceId);
      }

      public void Dispose()
      {
        _loggerScope?.Dispose();
        _scope.Dispose();
      }

      public IDispatchCommand GetCommandsDispatcher()
      {
        // Resolved from the child scope, so the dispatcher uses the user-specific registrations.
        return _scope.Resolve<IDispatchCommand>();
      }

      public IHandleUserLocalTime GetUserLocalTimeHandler()
      {
        return _scope.Resolve<IHandleUserLocalTime>();
      }
    }

    [SuppressMessage("ReSharper", "StructuredMessageTemplateProblem")]
    private static class Log
    {
      private static readonly Action<ILogger, string, Exception> _checkingUserIssues =
        LoggerMessage.Define<string>(LogLevel.Debug,
                                     new EventId(0, "CheckingUserIssues"),
                                     "Checking issues for user {userId}");

      private static readonly Action<ILogger, string, string, Exception> _issuesToCheck =
        LoggerMessage.Define<string, string>(LogLevel.Trace,
                                             new EventId(0, "CheckingIssues"),
                                             "Issues to check for {userId}: [{issuesIds}]");

      private static readonly Action<ILogger, string, string, DateTime?, Exception> _alreadyCheckedMessage =
        LoggerMessage.Define<string, string, DateTime?>(LogLevel.Debug,
                                                        new EventId(0, "AlreadyCheckedToday"),
                                                        "Lifecycles for issue:{issueId}, user:{userId} already checked today at {lastCheckUtc}, returning");

      private static readonly Action<ILogger, Exception> _noIssuesToCheckMessage =
        LoggerMessage.Define(LogLevel.Debug, new EventId(0, "NoIssuesToCheck"), "No issues to check, returning");

      private static readonly Action<ILogger, string, Exception> _dispatchingCommandToCheckIssue =
        LoggerMessage.Define<string>(LogLevel.Debug,
                                     new EventId(0, "DispatchingCommand"),
                                     "Dispatching command to check issue {issueId}");

      private static readonly Action<ILogger, Exception> _cancellationRequestedMessage =
        LoggerMessage.Define(LogLevel.Debug, new EventId(0, "CancellationRequested"), "Cancellation requested, returning");

      /// <summary>
      /// Kept in a field so the IsEnabled check and the delegate use the same level.
      /// </summary>
      private static readonly LogLevel _noUserProfileFoundLoggingLevel = LogLevel.Debug;
      private static readonly Action<ILogger, string, Exception> _noUserProfileFoundMessage =
        LoggerMessage.Define<string>(_noUserProfileFoundLoggingLevel,
                                     new EventId(0, "NoUserProfileFound"),
                                     "No user profile found for userId {userId}");
      public static void NoUserProfileFound(ILogger logger, string userId)
      {
        if (logger.IsEnabled(_noUserProfileFoundLoggingLevel))
        {
          _noUserProfileFoundMessage(logger, userId, null);
        }
      }

      /// <summary>
      /// Without EXTENDED_LOGGING the compiler removes every call site.
      /// </summary>
      [Conditional("EXTENDED_LOGGING")]
      public static void AlreadyCheckedToday(ILogger logger, string issueId, string userId, DateTime? lastCheckedUtc)
      {
        _alreadyCheckedMessage(logger, issueId, userId, lastCheckedUtc, null);
      }

      public static void IssuesToCheck(ILogger logger, string userId, IEnumerable<string> issuesIds)
      {
        // The Trace check avoids enumerating and joining ids when Trace is off. A null sequence
        // logs as an empty list.
        if (logger.IsEnabled(LogLevel.Trace))
        {
          _issuesToCheck(logger, userId, string.Join(",", issuesIds ?? new List<string>()), null);
        }
      }

      public static void CheckingUserIssues(ILogger logger, string userId)
      {
        _checkingUserIssues(logger, userId, null);
      }

      public static void NoIssuesToCheck(ILogger logger)
      {
        _noIssuesToCheckMessage(logger, null);
      }

      public static void DispatchingCommandToCheckIssue(ILogger logger, string issueId)
      {
        _dispatchingCommandToCheckIssue(logger, issueId, null);
      }

      public static void CancellationRequested(ILogger logger)
      {
        _cancellationRequestedMessage(logger, null);
      }
    }
  }
}
