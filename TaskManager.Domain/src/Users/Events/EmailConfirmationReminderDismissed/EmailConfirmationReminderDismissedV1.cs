/*
 * Event recording that the email confirmation reminder was dismissed. User applies it on every
 * call and its handler changes no state, so each repeat is recorded.
 */
using TaskManager.Common;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Users.Events.EmailConfirmationReminderDismissed
{
    public class EmailConfirmationReminderDismissedV1 : DomainEvent
    {
        public Id<User> Id { get; protected set; }

        public Id<User> OwnerId { get; protected set; }

        protected EmailConfirmationReminderDismissedV1() { }

        public EmailConfirmationReminderDismissedV1(Id<User> id, Id<User> ownerId)
        {
            Id = id;
            OwnerId = ownerId;
        }
    }
}
