/*
 * Logging helpers for user notification handling, written as ILogger extension methods. Each
 * message template is built once with LoggerMessage.Define and kept in a static delegate. Callers
 * pass a notification id and a type string. The error helper also passes on the exception.
 */
using Microsoft.Extensions.Logging;
using TaskManager.Common;
using TaskManager.Domain.Notifications;

namespace TaskManager.Infrastructure.DomainEventsObservers;

internal static class UserNotificationsObserverLog
{
    /// <summary>
    /// Kept as one constant so the IsEnabled guard and the Define call always refer to the same
    /// level.
    /// </summary>
    private const LogLevel AllRequiredDataNotFoundInNotificationLoggingLevel = LogLevel.Warning;

    private static readonly Action<ILogger, Id<UserNotification>, string, Exception?>
        AllRequiredDataNotFoundInNotificationMessage =
            LoggerMessage.Define<Id<UserNotification>, string>(AllRequiredDataNotFoundInNotificationLoggingLevel,
                new EventId(0, nameof(AllRequiredDataNotFoundInNotification)),
                "All required data not found in notification {NotificationId} of type {NotificationType}");

    public static void AllRequiredDataNotFoundInNotification(
        this ILogger logger,
        Id<UserNotification> id,
        string type)
    {
        // The guard skips the delegate call when Warning is disabled, and null is passed because
        // there is no exception for this case.
        if (logger.IsEnabled(AllRequiredDataNotFoundInNotificationLoggingLevel))
            AllRequiredDataNotFoundInNotificationMessage(logger, id, type, null);
    }

    private static readonly Action<ILogger, Id<UserNotification>, string, Exception?> ErrorProcessingNotificationMessage =
        LoggerMessage.Define<Id<UserNotification>, string>(
            LogLevel.Error,
            new EventId(0, nameof(ErrorProcessingNotification)),
            "Error processing notification {NotificationId} of type {NotificationType}");

    public static void ErrorProcessingNotification(
        this ILogger logger,
        Id<UserNotification> notificationId,
        string notificationType,
        Exception exc)
    {
        // The exception goes to the logger along with the id and type, so the log entry carries
        // its stack trace.
        ErrorProcessingNotificationMessage(logger, notificationId, notificationType, exc);
    }
}
