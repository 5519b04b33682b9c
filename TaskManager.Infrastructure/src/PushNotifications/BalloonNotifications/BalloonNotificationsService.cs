/*
 * Bridges message-bus traffic about balloon notifications to their handlers while the host runs.
 * StartAsync subscribes three private callbacks, one per message type. Each callback forwards its
 * message to the matching injected handler only when a current user profile exists and reports
 * HasSchemaUpgraded. Otherwise the message is dropped with no retry. StopAsync removes the two
 * dismiss subscriptions.
 */
using TaskManager.Application;
using TaskManager.Common.Messaging;
using TaskManager.Messaging.Abstractions.Bus;
using TaskManager.Messaging.Abstractions.Handlers;


namespace TaskManager.Infrastructure.PushNotifications.BalloonNotifications;

using Microsoft.Extensions.Hosting;

/// <summary>
/// Hosted service, so the host calls StartAsync and StopAsync around the application's lifetime.
/// </summary>
public class BalloonNotificationsService:IHostedService
{
    private readonly IMessageBus                                                _messageBus;
    /// <summary>
    /// These handlers receive a message only after the schema check in the matching callback has
    /// passed.
    /// </summary>
    private readonly IMessageHandler<NewBalloonNotificationEnqueuedMessage>     _newBalloonNotificationEnqueuedHandler;
    private readonly IMessageHandler<DismissBalloonNotificationByDataIdMessage> _dismissNotificationByDataIdHandler;
    private readonly IMessageHandler<DismissBalloonNotificationByIdMessage>     _dismissNotificationByIdHandler;
    /// <summary>
    /// Source of the current user profile, which is checked again on every incoming message rather
    /// than once at start.
    /// </summary>
    private readonly IUserProfilesService                                       _userProfilesService;


    public BalloonNotificationsService(IMessageBus                                                messageBus, 
                                       IUserProfilesService                                       userProfilesService,
                                       IMessageHandler<NewBalloonNotificationEnqueuedMessage>     newBalloonNotificationEnqueuedHandler, 
                                       IMessageHandler<DismissBalloonNotificationByDataIdMessage> dismissNotificationByDataIdHandler, 
                                       IMessageHandler<DismissBalloonNotificationByIdMessage>     dismissNotificationByIdHandler)
    {
        _messageBus                       = messageBus;
        _userProfilesService              = userProfilesService;
        _newBalloonNotificationEnqueuedHandler = newBalloonNotificationEnqueuedHandler;
        _dismissNotificationByDataIdHandler = dismissNotificationByDataIdHandler;
        _dismissNotificationByIdHandler     = dismissNotificationByIdHandler;
    }


    public Task StartAsync(CancellationToken cancellationToken)
    {
        // Method groups are passed, so the bus keeps delegates bound to this instance, and
        // Unsubscribe later receives delegates built from the same methods.
        _messageBus.Subscribe<NewBalloonNotificationEnqueuedMessage>(HandleNewBalloonNotificationEnqueuedMessage);
        _messageBus.Subscribe<DismissBalloonNotificationByDataIdMessage>(HandleDismissBalloonNotificationByDataIdMessage);
        _messageBus.Subscribe<DismissBalloonNotificationByIdMessage>(HandleDismissBalloonNotificationByIdMessage);

        // Subscribing is synchronous here, so an already completed task is returned and the token
        // is not used.
        return Task.CompletedTask;
    }


    public Task StopAsync(CancellationToken cancellationToken)
    {
        _messageBus.Unsubscribe<DismissBalloonNotificationByDataIdMessage>(HandleDismissBalloonNotificationByDataIdMessage);
        _messageBus.Unsubscribe<DismissBalloonNotificationByIdMessage>(HandleDismissBalloonNotificationByIdMessage);
        
        return Task.CompletedTask;
    }
    
    
    
    private void  HandleNewBalloonNotificationEnqueuedMessage(NewBalloonNotificationEnqueuedMessage message)
    {
        // A null profile makes the ?. chain yield null, and ?? turns that into false. Messages
        // that arrive before a profile is loaded, or before its schema upgrade, are therefore
        // discarded rather than held.
        if(_userProfilesService.GetCurrentUserProfile()?.HasSchemaUpgraded??false)
            _newBalloonNotificationEnqueuedHandler.Process(message);
    }

    private void HandleDismissBalloonNotificationByIdMessage(DismissBalloonNotificationByIdMessage message)
    {
        // Same gate as above: with no profile or no schema upgrade, the dismissal is skipped.
        if(_userProfilesService.GetCurrentUserProfile()?.HasSchemaUpgraded??false)
            _dismissNotificationByIdHandler.Process(message);
    }

    private void HandleDismissBalloonNotificationByDataIdMessage(DismissBalloonNotificationByDataIdMessage message)
    {
        if(_userProfilesService.GetCurrentUserProfile()?.HasSchemaUpgraded??false)
            _dismissNotificationByDataIdHandler.Process(message);
    }
}
