/*
 * User-scoped message that carries only the user id, nothing else.
 */
namespace TaskManager.Common.Messaging;

public class NewBalloonNotificationEnqueuedMessage : UserScopedMessage
{
    public NewBalloonNotificationEnqueuedMessage(string userId) : base(userId)
    {
    }
}
