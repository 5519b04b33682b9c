/*
 * Invitation from a user to an email address, recording when it was last sent and when Peeked was
 * last called, both from ApplicationTime.UtcNow. SendAgain clears InvitedAt until SetSent stamps
 * it again. Each method returns the same instance so calls can be chained.
 */
using TaskManager.Common;

namespace TaskManager.Domain.Users
{
    public class UserInvitation
    {
        public Id<User> SenderId { get; protected set; }

        public string Email { get; protected set; }

        public DateTime? InvitedAt { get; protected set; }

        public DateTime? LastPeekAt { get; protected set; }

        protected UserInvitation()
        {
        }

        public UserInvitation(Id<User> senderUserId, string email)
        {
            SenderId = senderUserId;
            Email = email;
        }

        public UserInvitation SendAgain()
        {
            InvitedAt = null;
            return this;
        }

        public UserInvitation SetSent()
        {
            InvitedAt = ApplicationTime.UtcNow;
            return this;
        }

        public UserInvitation Peeked()
        {
            LastPeekAt = ApplicationTime.UtcNow;
            return this;
        }
    }
}
