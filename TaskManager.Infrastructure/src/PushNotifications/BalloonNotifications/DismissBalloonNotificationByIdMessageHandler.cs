/*
 * Handles a request to dismiss one balloon by its numeric notification id for the message's user.
 * It fetches that user's presenter and passes the id through unchanged.
 */
using Microsoft.Extensions.Logging;
using Autofac;
using TaskManager.Application;
using TaskManager.Common.Messaging;
using TaskManager.Infrastructure.Messaging;


namespace TaskManager.Infrastructure.PushNotifications.BalloonNotifications;


public class DismissBalloonNotificationByIdMessageHandler: UserScopedMessageHandler<DismissBalloonNotificationByIdMessage>
{
    private readonly ICreateBalloonNotificationPresenter _balloonNotificationPresenterFactory;


    public DismissBalloonNotificationByIdMessageHandler(ILifetimeScope               rootScope,
                                                        IUserProfilesService         profiles,
                                                        ILoggerFactory               loggerFactory,
                                                        ICreateBalloonNotificationPresenter balloonNotificationPresenterFactory)
                                                        : base(rootScope, profiles, loggerFactory)
    {
        _balloonNotificationPresenterFactory = balloonNotificationPresenterFactory;
    }



    /// <summary>
    /// Unlike the data-id handler, there is no parsing step, so every message reaches the
    /// presenter. What an unknown id does is left to the presenter.
    /// </summary>
    protected override void Process(UserProfile userProfile, DismissBalloonNotificationByIdMessage byIdMessage)
    {
        var presenter = _balloonNotificationPresenterFactory.Create(userProfile);
        presenter.DismissNotificationByNotificationId(byIdMessage.NotificationId);
    }
}
