/*
 * User-scoped message that carries only the user id, nothing else.
 */
namespace TaskManager.Common.Messaging
{
    public class UserStateChangedMessage : UserScopedMessage
    {
        public UserStateChangedMessage(string userId) : base(userId)
        {
        }
    }
}
