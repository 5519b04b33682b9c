/*
 * User-scoped message that carries only the user id, nothing else.
 */
namespace TaskManager.Common.Messaging
{
    public class UserLoggedOutMessage : UserScopedMessage
    {
        public UserLoggedOutMessage(string userId) : base(userId)
        {
        }
    }
}
