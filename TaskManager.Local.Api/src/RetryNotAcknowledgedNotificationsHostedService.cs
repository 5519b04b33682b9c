/*
 * Every 10 seconds, for the current user, this refreshes balloon notifications through a presenter
 * made for that profile. It runs only for schema-upgraded profiles, and only after the shared
 * hosted-service delay has passed.
 */
using Autofac;
using Microsoft.Extensions.Logging;
using TaskManager.Application;
using TaskManager.Infrastructure;
using TaskManager.Infrastructure.PushNotifications.BalloonNotifications;

namespace TaskManager.Local.Api;

public class RetryNotAcknowledgedNotificationsHostedService : CurrentUserScopedJobHostedService
{
    private readonly ICreateBalloonNotificationPresenter _balloonNotificationPresenterFactory;
    private readonly IDelayHostedService _executionDelay;

    public RetryNotAcknowledgedNotificationsHostedService(
        ILogger<IssuesRemindersActivationHostedService> logger,
        IUserProfilesService userProfiles,
        ILifetimeScope scope,
        ICreateBalloonNotificationPresenter balloonNotificationPresenterFactory,
        IDelayHostedService executionDelay
    ) : base(logger, userProfiles, scope, TimeSpan.FromSeconds(10))
    {
        _balloonNotificationPresenterFactory = balloonNotificationPresenterFactory;
        _executionDelay = executionDelay;
    }

    protected override void ExecuteScopedJob(
        ILifetimeScope userScope,
        UserProfile userProfile,
        CancellationToken cancellationToken
    )
    {
        // This check comes before the delay, so profiles that are not upgraded end the tick
        // without waiting.
        if(!userProfile.HasSchemaUpgraded) return;
        
        _executionDelay.WaitForDelay(HostedServiceDelay.Timeout, cancellationToken);
        
        // A new presenter is made for each tick from the profile.
        var balloonNotificationPresenter = _balloonNotificationPresenterFactory.Create(userProfile);

        // Create may return null; the tick then ends without a refresh.
        balloonNotificationPresenter?.Refresh(cancellationToken);
    }
}
