/*
 * User-scoped message that carries only the user id, nothing else.
 */
namespace TaskManager.Common.Messaging;

public class RegisterUserAsNonProForPushNotificationsMessage: UserScopedMessage
{
    public RegisterUserAsNonProForPushNotificationsMessage(string userId) : base(userId)
    {
    }
}
