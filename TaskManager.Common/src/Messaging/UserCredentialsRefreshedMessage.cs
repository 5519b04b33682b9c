/*
 * User-scoped message that carries only the user id, nothing else.
 */
namespace TaskManager.Common.Messaging;

public class UserCredentialsRefreshedMessage: UserScopedMessage
{
    public UserCredentialsRefreshedMessage(string userId) : base(userId)
    {
    }
}
