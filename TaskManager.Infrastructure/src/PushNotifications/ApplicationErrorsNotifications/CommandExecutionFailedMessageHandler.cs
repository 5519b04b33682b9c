/*
 * Turns a failed-command message into a push notification. Process receives the affected user's
 * profile from the user-scoped base handler and tells that user's SignalR clients that errors
 * occurred.
 */
using Autofac;
using Microsoft.AspNetCore.SignalR;
using TaskManager.Application;
using TaskManager.Common.Messaging;
using TaskManager.Infrastructure.Messaging;
using ILoggerFactory = Microsoft.Extensions.Logging.ILoggerFactory;

namespace TaskManager.Infrastructure.PushNotifications.ApplicationErrorsNotifications;

public class CommandExecutionFailedMessageHandler :
    UserScopedMessageHandler<CommandExecutionFailedMessage>
{
    private readonly IHubContext<ApplicationErrorsNotificationsHub, IApplicationErrorNotification>
        _notificationsHub;

    public CommandExecutionFailedMessageHandler(
        ILifetimeScope rootScope,
        IUserProfilesService profiles,
        ILoggerFactory loggerFactory,
        IHubContext<ApplicationErrorsNotificationsHub, IApplicationErrorNotification> notificationsHub)
        : base(rootScope, profiles, loggerFactory)
    {
        _notificationsHub = notificationsHub;
    }

    protected override void Process(
        UserProfile userProfile,
        CommandExecutionFailedMessage notificationsMessage)
    {
        // Clients.User matches SignalR's user identifier, so this string must equal the identifier
        // SignalR resolves for that user; no message details are sent, only the call.
        _notificationsHub.Clients.User(userProfile.UserId.Value.ToString()).ErrorsOccurred();
    }
}
