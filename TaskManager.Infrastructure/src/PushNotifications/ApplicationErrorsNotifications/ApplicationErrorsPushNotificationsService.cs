/*
 * Hosted service that relays failed-command messages from the message bus to a message handler,
 * but only for users whose profile reports HasSchemaUpgraded. StartAsync subscribes the private
 * handler method and StopAsync unsubscribes the same method, so messages reach the handler only
 * between host start and stop. Neither method does asynchronous work; both return an already
 * completed task.
 */
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;
using TaskManager.Application;
using TaskManager.Common.Messaging;
using TaskManager.Messaging.Abstractions.Bus;
using TaskManager.Messaging.Abstractions.Handlers;

namespace TaskManager.Infrastructure.PushNotifications.ApplicationErrorsNotifications
{
    public class ApplicationErrorsPushNotificationsService : IHostedService
    {
        private readonly IMessageBus _messageBus;
        private readonly IMessageHandler<CommandExecutionFailedMessage> _messageHandler;
        private readonly IUserProfilesService _userProfilesService;

        public ApplicationErrorsPushNotificationsService(IMessageBus messageBus,
                                                         IMessageHandler<CommandExecutionFailedMessage> messageHandler,
                                                         IUserProfilesService userProfilesService)
        {
            _messageBus = messageBus;
            _messageHandler = messageHandler;
            _userProfilesService = userProfilesService;
        }

        public Task StartAsync(CancellationToken cancellationToken)
        {
            _messageBus.Subscribe<CommandExecutionFailedMessage>(HandleCommandExecutionFailedMessage);

            return Task.CompletedTask;
        }

        public Task StopAsync(CancellationToken cancellationToken)
        {
            _messageBus.Unsubscribe<CommandExecutionFailedMessage>(HandleCommandExecutionFailedMessage);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Runs for each CommandExecutionFailedMessage the bus delivers; the profile is fetched by
        /// the message's user id on every call rather than held by this class.
        /// </summary>
        private void HandleCommandExecutionFailedMessage(CommandExecutionFailedMessage message)
        {
            var userProfile = _userProfilesService.GetByUserId(message.UserId);

            // Messages for users whose profile has not had its schema upgraded are dropped
            // silently instead of being processed.
            if (userProfile.HasSchemaUpgraded == false)
                return;

            _messageHandler.Process(message);
        }
    }
}
