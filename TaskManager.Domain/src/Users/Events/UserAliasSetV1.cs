/*
 * Event that sets a user's alias. User applies it only when the new alias differs from the current
 * one, and replay copies it into the private Alias property.
 */
using TaskManager.Common;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Users.Events
{
    public class UserAliasSetV1 : DomainEvent
    {
        public Id<User> Id { get; protected set; }

        public UserAlias Alias { get; protected set; }

        protected UserAliasSetV1() { }

        public UserAliasSetV1(
            Id<User> id,
            UserAlias alias
        )
        {
            Id = id;
            Alias = alias;
        }
    }
}
