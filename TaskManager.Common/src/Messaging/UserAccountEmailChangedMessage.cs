/*
 * User-scoped message carrying a user's old and new email. The constructor sets the user id and
 * both addresses, which are protected-set afterwards.
 */
namespace TaskManager.Common.Messaging
{
    public class UserAccountEmailChangedMessage : UserScopedMessage
    {
        public string OldEmail { get; protected set; }
        public string NewEmail { get; protected set; }

        public UserAccountEmailChangedMessage(string userId, string oldEmail, string newEmail) : base(userId)
        {
            UserId = userId;
            OldEmail = oldEmail;
            NewEmail = newEmail;
        }
    }
}
