/*
 * Event clearing a user's verified state. User raises it right after an email change when the user
 * was verified, carrying the new address, which is null when the address was removed.
 */
using TaskManager.Common;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Users.Events.UserVerificationReverted
{
    public class UserVerificationRevertedV1 : DomainEvent
    {
        public Id<User> Id { get; protected set; }

        public Id<User> OwnerId { get; protected set; }

        public string EmailAddress { get; protected set; }

        public UserVerificationRevertedV1()
        {
        }

        public UserVerificationRevertedV1(Id<User> id, Id<User> ownerId, string emailAddress)
        {
            Id = id;
            OwnerId = ownerId;
            EmailAddress = emailAddress;
        }
    }
}
