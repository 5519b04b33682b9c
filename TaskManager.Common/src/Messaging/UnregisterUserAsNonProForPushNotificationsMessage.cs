/*
 * User-scoped message that carries only the user id, nothing else.
 */
namespace TaskManager.Common.Messaging;

public class UnregisterUserAsNonProForPushNotificationsMessage : UserScopedMessage
{
	public UnregisterUserAsNonProForPushNotificationsMessage(string userId) : base(userId)
	{
	}
}
