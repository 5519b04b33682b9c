/*
 * Handles a request to dismiss every balloon of one type tied to one data id for the message's
 * user. It gets that user's presenter from the factory. If the message's type string names a
 * BalloonType, it asks the presenter to dismiss by type and data id.
 */
using Autofac;
using Microsoft.Extensions.Logging;
using TaskManager.Application;
using TaskManager.Common.Messaging;
using TaskManager.Infrastructure.Messaging;

namespace TaskManager.Infrastructure.PushNotifications.BalloonNotifications;

public class DismissBalloonNotificationByDataIdMessageHandler: UserScopedMessageHandler<DismissBalloonNotificationByDataIdMessage>
{
    private readonly ICreateBalloonNotificationPresenter _balloonNotificationPresenterFactory;


    public DismissBalloonNotificationByDataIdMessageHandler(ILifetimeScope               rootScope,
                                                            IUserProfilesService         profiles,
                                                            ILoggerFactory               loggerFactory,
                                                            ICreateBalloonNotificationPresenter balloonNotificationPresenterFactory) 
                                                            : base(rootScope, profiles, loggerFactory)
    {
        _balloonNotificationPresenterFactory = balloonNotificationPresenterFactory;
    }



    /// <summary>
    /// The profile arrives from the base class. The presenter factory shown in this document
    /// returns one cached presenter per user.
    /// </summary>
    protected override void Process(UserProfile userProfile, DismissBalloonNotificationByDataIdMessage message)
    {
        var presenter    = _balloonNotificationPresenterFactory.Create(userProfile);

        // Enum.TryParse is case-sensitive here. "IssueReminder" maps to BalloonType.IssueReminder,
        // while "issuereminder" or an unknown name turns the message into a silent no-op.
        if (Enum.TryParse<BalloonType>(message.BalloonType, out var balloonType))
            presenter.DismissNotificationByDataId(balloonType, message.DataId);
    }
}
