/*
 * User-scoped message that carries only the user id, nothing else.
 */
namespace TaskManager.Common.Messaging
{
    public class UserCredentialsExpiredMessage : UserScopedMessage
    {
        public UserCredentialsExpiredMessage(string userId) : base(userId)
        {
        }
    }
}
