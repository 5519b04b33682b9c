/*
 * Every 30 seconds, for the current user, this finds issues with pending reminders and dispatches
 * one ActivateIssueReminder command for each. Each run first waits on the shared hosted-service
 * delay, then queries the read model through the user scope. Commands are sent one at a time in
 * query order, and each is waited on before the next. If the query returns nothing, a trace entry
 * is written and no command dispatcher is resolved. Logging goes through the nested Log class,
 * which checks that the level is enabled before calling its cached delegates.
 */
using System.Threading;
using Autofac;
using TaskManager.Application.Issues;
using TaskManager.Common.ReadModel;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;
using TaskManager.Application;
using TaskManager.Infrastructure;
using TaskManager.Local.Api.Infrastructure;
using TaskManager.ReadModel.Issues;
using Microsoft.Extensions.Logging;

namespace TaskManager.Local.Api;

public class IssuesRemindersActivationHostedService : CurrentUserScopedJobHostedService
{
    private readonly IDelayHostedService _executionDelay;
        
    public IssuesRemindersActivationHostedService(
        Microsoft.Extensions.Logging.ILogger<IssuesRemindersActivationHostedService> logger, 
        IUserProfilesService userProfiles,
        ILifetimeScope scope,
        IDelayHostedService executionDelay
    ) : base(logger, userProfiles, scope, TimeSpan.FromSeconds(30))
    {
        _executionDelay = executionDelay;
    }
    
    protected override void ExecuteScopedJob(ILifetimeScope userScope, UserProfile userProfile, CancellationToken cancellationToken)
    {
        // The cancellation token is passed to the delay so the wait is tied to the host's shutdown
        // token. Nothing is queried until the delay returns.
        _executionDelay.WaitForDelay(HostedServiceDelay.Timeout, cancellationToken);
        
        Log.ExecutingRemindersActivation(Logger);
        
        var readModel = userScope.Resolve<IReadModel>();
        
        var issuesWithRemindersQuery = new IssuesWithPendingRemindersQuery();

        var issuesWithActiveReminders = readModel.Query(issuesWithRemindersQuery);

        if (!issuesWithActiveReminders.Any())
        {
            Log.NoRemindersToActivate(Logger);
            return;
        }

        // The dispatcher is resolved only when there is at least one issue to handle.
        var commands = userScope.Resolve<IDispatchCommand>();

        foreach (var issue in issuesWithActiveReminders)
        {
            Log.DispatchingCommandForIssue(Logger, issue.IssueId);
            
            // Wait blocks until the command finishes or the token is cancelled. Cancellation
            // throws out of the loop, so the remaining issues are not dispatched in this run. A
            // failed command also throws, and stops the loop in the same way.
            commands.SendAsync(new ActivateIssueReminder
            {
                UserId = issue.OwnerUserId,
                IssueId = issue.IssueId,
                ReminderDate = issue.ReminderDate
            }).Wait(cancellationToken);
        }
    }

    /// <summary>
    /// Each level is kept in a field so the IsEnabled check and the Define call use the same value.
    /// When the level is off, the wrapper returns without calling the delegate.
    /// </summary>
    private static class Log
    {
        private static readonly LogLevel _noRemindersToActivateLogLevel = LogLevel.Trace;
        private static readonly Action<ILogger, Exception?> NoRemindersToActivateMessage = LoggerMessage.Define(
            _noRemindersToActivateLogLevel, 
            new EventId(0, nameof(NoRemindersToActivate)),
            "No reminders to activate");
        
        private static readonly LogLevel _executingRemindersActivationLogLevel = LogLevel.Trace;
        private static readonly Action<ILogger, Exception?> ExecutingRemindersActivationMessage = LoggerMessage.Define(
            _executingRemindersActivationLogLevel, 
            new EventId(0, nameof(ExecutingRemindersActivation)),
            "Executing reminders activation");
        
        private static readonly LogLevel _dispatchingCommandForIssueLogLevel = LogLevel.Debug;
        /// <summary>
        /// Define&lt;string&gt; makes IssueId a named structured property of the entry rather than
        /// text joined into the message.
        /// </summary>
        private static readonly Action<ILogger, string, Exception?> DispatchingCommandForIssueMessage = LoggerMessage.Define<string>(
            _dispatchingCommandForIssueLogLevel, 
            new EventId(0, nameof(DispatchingCommandForIssue)),
            "Dispatching command for issue {IssueId}");

        public static void ExecutingRemindersActivation(ILogger logger)
        {
            if (logger.IsEnabled(_executingRemindersActivationLogLevel))
            {
                ExecutingRemindersActivationMessage(logger, null);
            }
        }
        
        public static void DispatchingCommandForIssue(ILogger logger, string issueId)
        {
            if (logger.IsEnabled(_dispatchingCommandForIssueLogLevel))
            {
                DispatchingCommandForIssueMessage(logger, issueId, null);
            }
        }

        public static void NoRemindersToActivate(ILogger logger)
        {
            if (logger.IsEnabled(_noRemindersToActivateLogLevel))
            {
                NoRemindersToActivateMessage(logger, null);
            }
        }
    }
}
