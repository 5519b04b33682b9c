/*
 * User-scoped message that carries only the user id, nothing else.
 */
namespace TaskManager.Common.Messaging
{
    public class UserDataInitializedMigrated: UserScopedMessage
    {
        public UserDataInitializedMigrated(string userId) : base(userId)
        {
        }
    }
}
