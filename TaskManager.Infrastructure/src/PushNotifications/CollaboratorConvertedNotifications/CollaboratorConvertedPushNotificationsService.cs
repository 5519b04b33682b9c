/*
 * Hosted service that subscribes to converted-collaborator change messages on start and
 * unsubscribes on stop. Each message is handed to the injected handler unless the current user's
 * profile reports HasSchemaUpgraded as false.
 */
using System.Threading;
using System.Threading.Tasks;
using TaskManager.Application;
using TaskManager.Common.Messaging;
using TaskManager.Messaging.Abstractions.Bus;
using TaskManager.Messaging.Abstractions.Handlers;
using Microsoft.Extensions.Hosting;

namespace TaskManager.Infrastructure.PushNotifications.CollaboratorConvertedNotifications
{
	public class CollaboratorConvertedPushNotificationsService : IHostedService
	{
		private readonly IMessageBus _messageBus;
		private readonly IMessageHandler<CollaboratorConvertedNotificationsChangedMessage> _messageHandler;
		private readonly IUserProfilesService _userProfilesService;

		public CollaboratorConvertedPushNotificationsService(
			IMessageBus messageBus,
			IMessageHandler<CollaboratorConvertedNotificationsChangedMessage> messageHandler,
			IUserProfilesService userProfilesService)
		{
			_messageBus = messageBus;
			_messageHandler = messageHandler;
			_userProfilesService = userProfilesService;
		}

		public Task StartAsync(CancellationToken cancellationToken)
		{
			_messageBus.Subscribe<CollaboratorConvertedNotificationsChangedMessage>(HandleCollaboratorConvertedMessage);
			return Task.CompletedTask;
		}

		public Task StopAsync(CancellationToken cancellationToken)
		{
			_messageBus.Unsubscribe<CollaboratorConvertedNotificationsChangedMessage>(HandleCollaboratorConvertedMessage);
			return Task.CompletedTask;
		}

		private void HandleCollaboratorConvertedMessage(CollaboratorConvertedNotificationsChangedMessage message)
		{
			// Only an explicit false skips the message. With no current profile the
			// null-conditional yields null, null == false is false, and the message is still
			// processed; the UserProfileNotificationsService gates instead require true.
			if (_userProfilesService.GetCurrentUserProfile()?.HasSchemaUpgraded == false) return;
			_messageHandler.Process(message);
		}
	}
}
