/*
 * Shows a user one balloon notification at a time, taken from the head of a queue, and pushes it
 * over SignalR. When nothing is shown, Refresh peeks the queue, waits as the item's delay strategy
 * says, and drops items that are out of date. It then queries the read model through a data
 * provider for the balloon's data and records it as the current notification. Finally it sends
 * that data, or null, to every connection of the user. The dismiss methods remove items from the
 * queue, and when the dismissed item is the one on screen they clear it and call Refresh so the
 * next one takes its place.
 */
using System;
using System.Threading;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Logging;
using TaskManager.Application;
using TaskManager.Common.ReadModel;
using TaskManager.Infrastructure.PushNotifications.BalloonNotifications.DataProviders;
using TaskManager.Infrastructure.PushNotifications.BalloonNotifications.NotificationDelayStrategy;
using TaskManager.Infrastructure.PushNotifications.BalloonNotifications.Queue;

namespace TaskManager.Infrastructure.PushNotifications.BalloonNotifications
{
    /// <summary>
    /// Which notification counts as shown lives in instance state, so Refresh and the dismiss calls
    /// only agree when they run on the same presenter.
    /// </summary>
    public class BalloonNotificationPresenter : IBalloonNotificationPresenter
    {
        private readonly Microsoft.AspNetCore.SignalR.IHubContext<BalloonNotificationsHub, IBalloonNotifications> _notificationsHub;
        private readonly UserProfile _scopeUser;
        private readonly ILogger _logger;
        private readonly IReadModel _readModel;

        /// <summary>
        /// Null while nothing is shown. It is set only by a successful data query in Refresh and
        /// cleared only by the hide helpers; while it is set, Refresh skips the queue and re-sends
        /// the same data.
        /// </summary>
        private CurrentNotification? _currentNotification;
        private readonly IBalloonNotificationsQueue _balloonNotificationsQueue;
        private readonly ICreateNotificationItemDataProvider _notificationItemDataProviderFactory;
        private readonly ICreateNotificationDelayStrategy _notificationDelayStrategyFactory;
        private readonly ICheckIfNotificationIsUpToDate _upToDateValidator;

        public BalloonNotificationPresenter(
            UserProfile scopeUser,
            IReadModel readModel,
            Microsoft.AspNetCore.SignalR.IHubContext<BalloonNotificationsHub, IBalloonNotifications> notificationsHub,
            IBalloonNotificationsQueue balloonNotificationsQueue,
            ILoggerFactory loggerFactory,
            ICreateNotificationItemDataProvider notificationItemDataProviderFactory,
            ICreateNotificationDelayStrategy notificationDelayStrategyFactory,
            ICheckIfNotificationIsUpToDate upToDateValidator)
        {
            _scopeUser = scopeUser;
            _readModel = readModel;
            _notificationsHub = notificationsHub;
            _logger = loggerFactory.CreateLogger(nameof(BalloonNotificationPresenter));
            _balloonNotificationsQueue = balloonNotificationsQueue;
            _notificationItemDataProviderFactory = notificationItemDataProviderFactory;
            _notificationDelayStrategyFactory = notificationDelayStrategyFactory;
            _upToDateValidator = upToDateValidator;
        }

        public void Refresh(CancellationToken cancellationToken)
        {
            // A new item is picked only when nothing is shown; otherwise control falls through to
            // the send and the current data is pushed again.
            if (_currentNotification == null)
            {
                // The item is removed from the queue explicitly on the stale, no-provider and
                // no-data paths, or later by a dismiss call.
                IBalloonNotificationItem? nextNotification = _balloonNotificationsQueue.Peek();
                if (nextNotification != null)
                {
                    // The delay blocks this thread before the staleness check, so an item that
                    // went out of date during the wait is still caught below.
                    _notificationDelayStrategyFactory.CreateFor(nextNotification).DelayNotification(nextNotification, cancellationToken);

                    // A stale item is removed and Refresh recurses to try the new head. The return
                    // keeps this call from sending a second time, because the nested call already
                    // pushed its result.
                    if (!_upToDateValidator.IsUpToDate(nextNotification))
                    {
                        Log.RemovingOutOfDateNotification(_logger, nextNotification.NotificationType, nextNotification.NotificationDataId);
                        _balloonNotificationsQueue.RemoveByNotificationId(nextNotification.Id);

                        Refresh(cancellationToken);
                        return;
                    }

                    // The factory picks a data provider for the item; null means none matched,
                    // which is logged and the item removed from the queue.
                    IProvideNotificationItemData? balloonNotificationDataProvider = _notificationItemDataProviderFactory.CreateFor(nextNotification);

                    if (balloonNotificationDataProvider == null)
                    {
                        Log.ProviderNotFoundForNotificationOfType(_logger, nextNotification.NotificationType);
                        _balloonNotificationsQueue.RemoveByNotificationId(nextNotification.Id);
                    }

                    try
                    {
                        // Up to 10 query attempts: i runs from 10 down to 1, and attempts 1 to 9
                        // sleep 1000 ms when no data comes back. An empty tenth attempt (i == 1)
                        // removes the item, so at most about 9 seconds of sleep pass before giving
                        // up.
                        for (int i = 10; i > 0; i--)
                        {
                            BalloonNotification notificationData = _readModel.Query(balloonNotificationDataProvider);

                            if (notificationData == null && i == 1)
                            {
                                Log.RemovingNotificationWithoutDataFound(_logger, nextNotification.Id, nextNotification.NotificationType, nextNotification.NotificationDataId);
                                _balloonNotificationsQueue.RemoveByNotificationId(nextNotification.Id);

                                // Moves on to the next queued item; afterwards this loop ends
                                // because i drops to 0.
                                Refresh(cancellationToken);
                            }
                            else if (notificationData == null)
                            {
                                Thread.Sleep(1000);
                            }
                            else
                            {
                                // Pairing the item with its data marks it as shown until it is
                                // dismissed.
                                _currentNotification = new CurrentNotification(nextNotification, notificationData);
                                break;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // A failed query is only logged. The item is not removed here and nothing
                        // becomes current, so the send below pushes null unless a notification was
                        // already set.
                        Log.ErrorGettingNotificationData(_logger, nextNotification.Id, nextNotification.NotificationType, nextNotification.NotificationDataId, e);
                    }
                }
            }

            // Every path that does not return early reaches this send. Null data tells the user's
            // clients that no balloon is shown, and the user id string is the SignalR user key.
            _notificationsHub.Clients.User(_scopeUser.UserId.ToString()).NotificationChanged(_currentNotification?.Data);
        }

        /// <summary>
        /// The item is removed from the queue before hiding, so the Refresh triggered by the hide
        /// cannot pick the same item again.
        /// </summary>
        public void DismissNotificationByNotificationId(long notificationId)
        {
            _balloonNotificationsQueue.RemoveByNotificationId(notificationId);
            HideCurrentNotificationIfShown(notificationId);
        }

        /// <summary>
        /// Same order as the id variant, but queued items are matched by notification type and data
        /// id instead of by queue id.
        /// </summary>
        public void DismissNotificationByDataId(BalloonType notificationType, string notificationDataId)
        {
            _balloonNotificationsQueue.RemoveByDataId(notificationType, notificationDataId);
            HideCurrentNotificationIfShown(notificationType, notificationDataId);
        }

        private void HideCurrentNotificationIfShown(long notificationId)
        {
            // When nothing is shown, or a different item is shown, the queue removal is enough and
            // no push is sent.
            if (_currentNotification?.Item == null) return;
            if (_currentNotification.Item.Id != notificationId) return;

            _currentNotification = null;
            // After clearing, this waits 1 second; Refresh then shows the next queued item, or
            // sends null if Peek finds nothing.
            Thread.Sleep(1000);
            Refresh(CancellationToken.None);
        }

        private void HideCurrentNotificationIfShown(BalloonType type, string notificationDataId)
        {
            if (_currentNotification?.Item == null) return;
            // Both the type and the data id must match the shown item.
            if (_currentNotification.Item.NotificationType != type || _currentNotification.Item.NotificationDataId != notificationDataId) return;

            _currentNotification = null;
            Thread.Sleep(1000);
            Refresh(CancellationToken.None);
        }

        /// <summary>
        /// Keeps the queue item, used to match dismiss calls, together with the queried data, which
        /// is what gets pushed.
        /// </summary>
        private class CurrentNotification
        {
            public CurrentNotification(IBalloonNotificationItem item, BalloonNotification data)
            {
                Item = item;
                Data = data;
            }

            public BalloonNotification Data { get; }
            public IBalloonNotificationItem Item { get; }
        }

        /// <summary>
        /// Precompiled LoggerMessage delegates. All four log at Warning with event id 0, so only
        /// the event name tells them apart; balloon types are passed as strings through ToString.
        /// </summary>
        private static class Log
        {
            private static readonly Action<ILogger, string, Exception> _providerNotFoundForNotificationOfType = LoggerMessage.Define<string>(
                LogLevel.Warning,
                new EventId(0, nameof(ProviderNotFoundForNotificationOfType)),
                "Provider not found for {notificationType} notification");

            private static readonly Action<ILogger, string, string, Exception> _removingOutOfDateNotification = LoggerMessage.Define<string, string>(
                LogLevel.Warning,
                new EventId(0, nameof(RemovingOutOfDateNotification)),
                "Removing out of date notification {notificationType}, {id}");

            private static readonly Action<ILogger, long, string, string, Exception> _removingNotificationWithoutDataFound = LoggerMessage.Define<long, string, string>(
                LogLevel.Warning,
                new EventId(0, nameof(RemovingNotificationWithoutDataFound)),
                "Removing notification {id} of type {notificationType} for data id {notificationDataId} because its data was not provided");

            private static readonly Action<ILogger, long, string, string, Exception> _errorGettingNotificationData = LoggerMessage.Define<long, string, string>(
                LogLevel.Warning,
                new EventId(0, nameof(ErrorGettingNotificationData)),
                "Error getting data for notification {id} of type {notificationType} for data id {notificationDataId}");

            public static void ProviderNotFoundForNotificationOfType(ILogger logger, BalloonType notificationNotificationType)
            {
                _providerNotFoundForNotificationOfType(logger, notificationNotificationType.ToString(), null);
            }

            public static void RemovingOutOfDateNotification(ILogger logger, BalloonType notificationNotificationType, string id)
            {
                _removingOutOfDateNotification(logger, notificationNotificationType.ToString(), id, null);
            }

            public static void RemovingNotificationWithoutDataFound(ILogger logger, long notificationId, BalloonType notificationNotificationType, string notificationNotificationDataId)
            {
                _removingNotificationWithoutDataFound(logger, notificationId, notificationNotificationType.ToString(), notificationNotificationDataId, null);
            }

            public static void ErrorGettingNotificationData(ILogger logger, long notificationId, BalloonType notificationNotificationType, string notificationNotificationDataId, Exception e)
            {
                _errorGettingNotificationData(logger, notificationId, notificationNotificationType.ToString(), notificationNotificationDataId, e);
            }
        }
    }
}
