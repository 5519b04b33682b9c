/*
 * Event marking a user as removed, with the remover's id kept as a string. User raises it only
 * once, and replay sets IsRemoved.
 */
using TaskManager.Common;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Users.Events
{
    public class UserRemovedV1 : DomainEvent
    {
        public Id<User> Id { get; protected set; }

        public string RemoverId { get; protected set; }

        protected UserRemovedV1() { }

        public UserRemovedV1(Id<User> id, string removerId)
        {
            Id = id;
            RemoverId = removerId;
        }
    }
}
