/*
 * Every two minutes, inside the current user's scope supplied by the base class, drains the
 * disabled-synchronization notification queue one incident at a time. It peeks the oldest, reports
 * it with the application's version, name and the user profile, then dequeues it. The loop ends
 * when the queue is empty, cancellation is requested, or a step fails; a failure is logged and
 * leaves that incident queued for the next run.
 */
using System;
using System.Threading;
using Autofac;
using Microsoft.Extensions.Logging;
using TaskManager.Application;
using TaskManager.Extensions.Diagnostics;
using TaskManager.Infrastructure.Synchronization.DisabledNotifications;

namespace TaskManager.Local.Api.Infrastructure.Synchronization.DisabledSynchronization;

public class DisabledSynchronizationReportingHostedService : CurrentUserScopedJobHostedService
{
    public DisabledSynchronizationReportingHostedService(
        ILoggerFactory loggerFactory,
        IUserProfilesService userProfiles,
        ILifetimeScope scope) : base(
        loggerFactory.CreateLogger("DisabledSynchronizationReporting.Service"),
        userProfiles,
        scope,
        repeatsEvery: TimeSpan.FromMinutes(2))
    {
    }

    protected override void ExecuteScopedJob(ILifetimeScope userScope, UserProfile userProfile, CancellationToken cancellationToken)
    {
        var notificationQueue = userScope.Resolve<IDisabledSynchronizationNotificationsQueue>();
        var reporter = userScope.Resolve<IReportDisabledSynchronizationNotification>();

        while (true)
        {
            // The queue must also implement the peek and dequeue interfaces, or these casts throw;
            // .Result blocks this thread until the peek completes.
            var notification = ((IPeekDisabledSynchronizationNotification)notificationQueue).Peek().Result;
            if (notification == null || cancellationToken.IsCancellationRequested)
                break;

            try
            {
                // Reporting comes before dequeuing, so an incident is removed only after a
                // successful report.
                reporter.Report(
                    ApplicationDescriptor.Instance.Version,
                    ApplicationDescriptor.Instance.ApplicationName,
                    userProfile,
                    notification).Wait(System.Threading.CancellationToken.None);

                ((IDequeueDisabledSynchronizationNotification)notificationQueue).Dequeue(notification.UserId, notification.IncidentId).Wait(System.Threading.CancellationToken.None);
            }
            catch (Exception exc)
            {
                Log.ErrorProcessingNotification(Logger, exc, (string)userProfile.UserId, notification.IncidentId);
                // Stopping here avoids retrying the same failing incident in a tight loop; the
                // next scheduled run tries again.
                break;
            }
        }
    }

    static class Log
    {
        static readonly Action<ILogger, string, string, Exception> ErrorProcessingNotificationMessage = LoggerMessage.Define<string, string>(
            LogLevel.Error,
            new EventId(0, nameof(ErrorProcessingNotification)),
            "Error processing {IncidentId} for user {UserId}");

        public static void ErrorProcessingNotification(ILogger logger, Exception exc, string userId, string incidentId)
        {
            // The template names IncidentId first, so the arguments are passed in that order
            // rather than the method's.
            ErrorProcessingNotificationMessage(logger, incidentId, userId, exc);
        }
    }
}
