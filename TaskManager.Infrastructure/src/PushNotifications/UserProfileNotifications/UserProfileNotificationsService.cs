/*
 * Hosted service that connects four user-profile messages on the message bus to their handlers:
 * credentials expired, credentials refreshed, logged out, and synchronization availability
 * changed. StartAsync subscribes all four, and StopAsync unsubscribes the same four method groups,
 * so the two lists must change together when a message type is added. Each subscription passes
 * through a gate that forwards the message only when a current user profile exists and reports
 * HasSchemaUpgraded as true.
 */
using System.Threading;
using System.Threading.Tasks;
using TaskManager.Application;
using TaskManager.Common.Messaging;
using TaskManager.Messaging.Abstractions.Bus;
using TaskManager.Messaging.Abstractions.Handlers;
using Microsoft.Extensions.Hosting;

namespace TaskManager.Infrastructure.PushNotifications.UserProfileNotifications
{
	public class UserProfileNotificationsService : IHostedService
	{
		private readonly IMessageBus _messageBus;
		private readonly IMessageHandler<UserCredentialsExpiredMessage> _userCredentialsExpiredHandler;
		private readonly IMessageHandler<UserCredentialsRefreshedMessage> _userCredentialsRefreshedHandler;
		private readonly IMessageHandler<UserLoggedOutMessage> _userLoggedOutHandler;
		private readonly IMessageHandler<SynchronizationAvailabilityChangedMessage> _synchronizationAvailabilityHandler;
		private readonly IUserProfilesService _userProfilesService;

		public UserProfileNotificationsService(
			IMessageBus messageBus,
			IMessageHandler<UserCredentialsExpiredMessage> userCredentialsExpiredHandler,
			IMessageHandler<UserCredentialsRefreshedMessage> userCredentialsRefreshedHandler,
			IMessageHandler<UserLoggedOutMessage> userLoggedOutHandler,
			IMessageHandler<SynchronizationAvailabilityChangedMessage> synchronizationAvailabilityHandler,
			IUserProfilesService userProfilesService)
		{
			_messageBus = messageBus;
			_userCredentialsExpiredHandler = userCredentialsExpiredHandler;
			_userCredentialsRefreshedHandler = userCredentialsRefreshedHandler;
			_userLoggedOutHandler = userLoggedOutHandler;
			_userProfilesService = userProfilesService;
			_synchronizationAvailabilityHandler = synchronizationAvailabilityHandler;
		}

		/// <summary>
		/// Subscribing is synchronous; the token is not used and the returned task is already
		/// complete.
		/// </summary>
		public Task StartAsync(CancellationToken cancellationToken)
		{
			_messageBus.Subscribe<UserCredentialsExpiredMessage>(HandleUserCredentialsExpiredMessage);
			_messageBus.Subscribe<UserCredentialsRefreshedMessage>(HandleUserCredentialsRefreshedMessage);
			_messageBus.Subscribe<UserLoggedOutMessage>(HandleUserLoggedOutMessage);
			_messageBus.Subscribe<SynchronizationAvailabilityChangedMessage>(HandleSynchronizationAvailabilityChangedMessage);

			return Task.CompletedTask;
		}

		/// <summary>
		/// The same method groups as in StartAsync are passed, so each handler is removed from the
		/// bus that registered it.
		/// </summary>
		public Task StopAsync(CancellationToken cancellationToken)
		{
			_messageBus.Unsubscribe<UserCredentialsExpiredMessage>(HandleUserCredentialsExpiredMessage);
			_messageBus.Unsubscribe<UserCredentialsRefreshedMessage>(HandleUserCredentialsRefreshedMessage);
			_messageBus.Unsubscribe<UserLoggedOutMessage>(HandleUserLoggedOutMessage);
			_messageBus.Unsubscribe<SynchronizationAvailabilityChangedMessage>(HandleSynchronizationAvailabilityChangedMessage);

			return Task.CompletedTask;
		}

		/// <summary>
		/// This requires an explicit true: a missing current profile yields null, null == true is
		/// false, and the message is dropped. It is stricter than the converted-collaborator
		/// service, which still processes messages when there is no profile.
		/// </summary>
		private void HandleUserCredentialsExpiredMessage(UserCredentialsExpiredMessage message)
		{
			if (_userProfilesService.GetCurrentUserProfile()?.HasSchemaUpgraded == true)
				_userCredentialsExpiredHandler.Process(message);
		}

		private void HandleUserCredentialsRefreshedMessage(UserCredentialsRefreshedMessage message)
		{
			if (_userProfilesService.GetCurrentUserProfile()?.HasSchemaUpgraded == true)
				_userCredentialsRefreshedHandler.Process(message);
		}

		private void HandleUserLoggedOutMessage(UserLoggedOutMessage message)
		{
			if (_userProfilesService.GetCurrentUserProfile()?.HasSchemaUpgraded == true)
				_userLoggedOutHandler.Process(message);
		}

		/// <summary>
		/// Same gate as the other three handlers; only the handler it forwards to differs.
		/// </summary>
		private void HandleSynchronizationAvailabilityChangedMessage(SynchronizationAvailabilityChangedMessage message)
		{
			if (_userProfilesService.GetCurrentUserProfile()?.HasSchemaUpgraded == true)
				_synchronizationAvailabilityHandler.Process(message);
		}
	}
}
