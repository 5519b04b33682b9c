/*
 * Event marking a user verified, with the email address it had at that moment. User raises it only
 * when the user is not already verified, and replay sets IsVerified.
 */
using TaskManager.Common;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Users.Events.UserVerified
{
    public class UserVerifiedV1 : DomainEvent
    {
        public Id<User> Id { get; protected set; }

        public Id<User> OwnerId { get; protected set; }

        public string? EmailAddress { get; protected set; }

        public UserVerifiedV1()
        {
        }

        public UserVerifiedV1(Id<User> id, Id<User> ownerId, string? emailAddress)
        {
            Id = id;
            OwnerId = ownerId;
            EmailAddress = emailAddress;
        }
    }
}
