/*
 * Holds back an activated-reminder balloon until the user's synchronization has caught up with the
 * reminder's activation time. It returns at once when the remote events server reports itself
 * offline. Otherwise, if the last merge date is missing or earlier than ActivatedAt, it signals
 * the scope user's remote events stream and polls the synchronization statistics once a second for
 * up to 15 tries. The calling thread is blocked throughout, and the nested Log class holds cached
 * trace message delegates.
 */
using System;
using System.Threading;
using Microsoft.Extensions.Logging;
using TaskManager.Application;
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.Infrastructure.PushNotifications.BalloonNotifications.NotificationDelayStrategy;
using TaskManager.Infrastructure.PushNotifications.BalloonNotifications.Queue;
using TaskManager.Infrastructure.Remoting;
using TaskManager.Infrastructure.Synchronization;

namespace TaskManager.Infrastructure.PushNotifications.BalloonNotifications.IssueReminderActivatedNotification
{
    public class IssueReminderActivatedNotificationDelayStrategy : IProvideNotificationDelayStrategy<IssueReminderActivatedNotification>
    {
        private readonly IUserSynchronizationStatisticsProvider _userSynchronizationStatistics;
        private readonly IMonitorRemoteEventsServer _remoteEventsServerMonitor;
        private readonly IObserveRemoteEventsStreams<Id<User>> _remoteEventsStreamsMonitor;
        /// <summary>
        /// This user's remote events stream is the one signalled; the notification's own UserId is
        /// not consulted.
        /// </summary>
        private readonly UserProfile _scopeUser;
        private readonly ILogger _logger;

        public IssueReminderActivatedNotificationDelayStrategy(
            UserProfile scopeUser,
            IUserSynchronizationStatisticsProvider userSynchronizationStatistics,
            IMonitorRemoteEventsServer remoteEventsServerMonitor,
            IObserveRemoteEventsStreams<Id<User>> remoteEventsStreamsMonitor,
            ILoggerFactory loggerFactory)
        {
            _scopeUser = scopeUser;
            _userSynchronizationStatistics = userSynchronizationStatistics;
            _remoteEventsServerMonitor = remoteEventsServerMonitor;
            _remoteEventsStreamsMonitor = remoteEventsStreamsMonitor;
            _logger = loggerFactory.CreateLogger(nameof(IssueReminderActivatedNotificationDelayStrategy));
        }

        /// <summary>
        /// The cast throws InvalidCastException for any other item type, so this strategy must be
        /// used only with IssueReminderActivatedNotification.
        /// </summary>
        public void DelayNotification(IBalloonNotificationItem notification, CancellationToken cancellationToken)
        {
            WaitForSynchronization((IssueReminderActivatedNotification)notification, cancellationToken);
        }

        private void WaitForSynchronization(IssueReminderActivatedNotification issueReminderActivatedNotification, CancellationToken cancellationToken)
        {
            // Blocks synchronously on the asynchronous online check, and a null result is not
            // treated as offline, so the method goes on to the merge-date check.
            var isConnectedToRemoteEvents = _remoteEventsServerMonitor.IsOnline().Result;

            if (isConnectedToRemoteEvents.HasValue && isConnectedToRemoteEvents.Value == false)
            {
                Log.RemoteServerOffline(_logger);
                return; // if no remote server no need to wait for sync
            }

            // Read once up front, so an already up-to-date merge date skips the wait entirely; for
            // example, ActivatedAt 10:00:00 with LastMergeDate 10:00:05 returns immediately.
            var lastMergeDate = _userSynchronizationStatistics.GetSynchronizationStatistics().LastMergeDate;

            Log.GotReminder(_logger, issueReminderActivatedNotification.ActivatedAt, lastMergeDate);

            if (lastMergeDate.HasValue == false || lastMergeDate.Value < issueReminderActivatedNotification.ActivatedAt)
            {
                // scope sync - client or flow might block to wait until merge is processed by remote server
                _remoteEventsStreamsMonitor.NotifyChanged(_scopeUser.UserId);

                Log.WaitingForSync(_logger);

                // wait for synchronization to be performed, wait for maximum 15 seconds
                for (var i = 0; i < 15; i++)
                {
                    // Cancellation is checked before each one-second sleep, so it is noticed
                    // within about a second and ends the wait without a log entry.
                    if (cancellationToken.IsCancellationRequested)
                        return;

                    Thread.Sleep(1000);

                    // Example: with ActivatedAt 10:00:00, polls reading 09:59:50 and then 10:00:02
                    // end the loop after about two seconds. If no poll catches up, the loop runs
                    // out after about 15 seconds and the method returns without logging.
                    lastMergeDate = _userSynchronizationStatistics.GetSynchronizationStatistics().LastMergeDate;

                    if (lastMergeDate.HasValue && lastMergeDate.Value >= issueReminderActivatedNotification.ActivatedAt)
                    {
                        Log.WaitingForSyncSuccess(_logger);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Logging helpers built with LoggerMessage.Define, so each template is parsed once and
        /// formatting happens only when Trace is enabled; every message uses event id 0 with its
        /// own name.
        /// </summary>
        private static class Log
        {
            private static readonly Action<ILogger, DateTime, DateTime?, Exception?> _gotReminderMessage =
                LoggerMessage.Define<DateTime, DateTime?>(LogLevel.Trace, new EventId(0, nameof(GotReminder)), "Got reminder notification activated at {activatedAt}, last synchronization at {lastSynchronization}");

            private static readonly Action<ILogger, Exception?> _waitingForSyncMessage =
                LoggerMessage.Define(LogLevel.Trace, new EventId(0, nameof(WaitingForSync)), "Waiting for synchronization to show notification");

            private static readonly Action<ILogger, Exception?> _waitingForSyncSuccessMessage =
                LoggerMessage.Define(LogLevel.Trace, new EventId(0, nameof(WaitingForSyncSuccess)), $"Finish waiting - synchronization performed");

            private static readonly Action<ILogger, Exception?> _remoteServerOfflineMessage =
                LoggerMessage.Define(LogLevel.Trace, new EventId(0, nameof(RemoteServerOffline)), "Remote server offline - skip waiting for synchronization");

            public static void GotReminder(ILogger logger, DateTime activatedAt, DateTime? lastSynchronization)
            {
                _gotReminderMessage(logger, activatedAt, lastSynchronization, null);
            }

            public static void WaitingForSync(ILogger logger)
            {
                _waitingForSyncMessage(logger, null);
            }

            public static void WaitingForSyncSuccess(ILogger logger)
            {
                _waitingForSyncSuccessMessage(logger, null);
            }

            public static void RemoteServerOffline(ILogger logger)
            {
                _remoteServerOfflineMessage(logger, null);
            }
        }
    }
}
