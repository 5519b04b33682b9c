/*
 * Reacts to the notice that a balloon was enqueued by getting the affected user's presenter and
 * asking it to refresh, so newly queued items can be shown. The message's own contents are not
 * read.
 */
using Autofac;
using Microsoft.Extensions.Logging;
using TaskManager.Application;
using TaskManager.Common.Messaging;
using TaskManager.Infrastructure.Messaging;

namespace TaskManager.Infrastructure.PushNotifications.BalloonNotifications;

public class NewBalloonNotificationEnqueuedMessageHandler: UserScopedMessageHandler<NewBalloonNotificationEnqueuedMessage>
{
    private readonly ICreateBalloonNotificationPresenter _balloonNotificationPresenterFactory;

    public NewBalloonNotificationEnqueuedMessageHandler(ILifetimeScope               rootScope,
                                                        IUserProfilesService         profiles,
                                                        ILoggerFactory               loggerFactory,
                                                        ICreateBalloonNotificationPresenter balloonNotificationPresenterFactory) 
                                                        
                                                        : base(rootScope, profiles, loggerFactory)
    {
        _balloonNotificationPresenterFactory = balloonNotificationPresenterFactory;
    }



    /// <summary>
    /// The message is only a trigger: the user it concerns comes in as userProfile from the base
    /// class, not from checkMessage.
    /// </summary>
    protected override void Process(UserProfile userProfile, NewBalloonNotificationEnqueuedMessage checkMessage)
    {
        var balloonNotificationPresenter = _balloonNotificationPresenterFactory.Create(userProfile);
        // CancellationToken.None means this refresh cannot be cancelled from here.
        balloonNotificationPresenter.Refresh(CancellationToken.None);
    }
}
