/*
 * Forwards a user-state change message as a StateChanged push to every SignalR connection of the
 * user named in the message.
 */
using Microsoft.AspNetCore.SignalR;
using TaskManager.Common.Extensions.Task;
using TaskManager.Common.Messaging;
using TaskManager.Messaging.Abstractions.Handlers;

namespace TaskManager.Infrastructure.PushNotifications.StateChangedNotifications
{
	public class UserStateChangedMessageHandler : IMessageHandler<UserStateChangedMessage>
	{
		private readonly IHubContext<StateChangedNotificationsHub, IStateChangedNotifications> _notificationsHub;

		public UserStateChangedMessageHandler(
			IHubContext<StateChangedNotificationsHub, IStateChangedNotifications> notificationsHub)
		{
			_notificationsHub = notificationsHub;
		}

		public void Process(object message)
		{
			// The direct cast throws InvalidCastException for any other message type.
			UserStateChangedMessage stateChangedMessage = (UserStateChangedMessage)message;

			// The send task is passed to FireAndForget instead of being awaited, so Process stays
			// synchronous.
			_notificationsHub.Clients.User(stateChangedMessage.UserId).StateChanged().FireAndForget();
		}
	}
}
