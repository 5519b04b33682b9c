/*
 * Event for a display-name change that keeps both the old and the new display name and short name,
 * so the change can be read from the event alone. User raises it only for a real user, and its
 * handler copies only the new values.
 */
using TaskManager.Common;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Users.Events
{
    public class DisplayNameChangedV1 : DomainEvent
    {
        public Id<User> Id { get; protected set; }

        public Id<User> OwnerId { get; protected set; }

        public string? OldDisplayName { get; protected set; }

        public string? NewDisplayName { get; protected set; }

        public string? OldShortName { get; protected set; }

        public string? NewShortName { get; protected set; }

        protected DisplayNameChangedV1() { }

        public DisplayNameChangedV1(
            Id<User> id,
            Id<User> ownerId,
            string? oldDisplayName,
            string? newDisplayName,
            string? oldShortName,
            string? newShortName
        )
        {
            Id = id;
            OwnerId = ownerId;
            OldDisplayName = oldDisplayName;
            NewDisplayName = newDisplayName;
            OldShortName = oldShortName;
            NewShortName = newShortName;
        }
    }
}
