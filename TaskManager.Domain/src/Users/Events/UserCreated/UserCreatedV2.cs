/*
 * Current creation event that starts a user stream. User's protected constructor raises it, and
 * its handler copies the id, owner, names, email, avatar path and account id. KnownLanguage is
 * carried here but ignored by that handler; the language reaches User's state through a separate
 * UserKnownLanguageSavedV1 applied right after creation.
 */
using TaskManager.Common;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Users.Events.UserCreated
{
    public class UserCreatedV2 : DomainEvent, IInitializeStream
    {
        public Id<User> Id { get; protected set; }

        public Id<User> OwnerId { get; protected set; }

        public string? DisplayName { get; protected set; }

        public string? EmailAddress { get; protected set; }

        public string? AvatarPath { get; protected set; }

        public string ShortName { get; protected set; } = null!;

        public long? AccountId { get; protected set; }

        public string? KnownLanguage { get; protected set; }

        protected UserCreatedV2() { }

        public UserCreatedV2(
            Id<User> id,
            Id<User> ownerId,
            string? shortName,
            string? displayName,
            string? emailAddress,
            string? avatarPath,
            long? accountId,
            string? knownLanguage
        )
        {
            Id = id;
            OwnerId = ownerId;
            DisplayName = displayName;
            EmailAddress = emailAddress;
            AvatarPath = avatarPath;
            ShortName = shortName;
            AccountId = accountId;
            KnownLanguage = knownLanguage;
        }

        /// <summary>
        /// Sets the same fields as the constructor above, then CloneCommonProperties copies the
        /// shared DomainEvent properties from sourceEvent. That copy runs after the field
        /// assignments, so the new event carries the source's common properties.
        /// </summary>
        public UserCreatedV2(
            Id<User> id,
            Id<User> ownerId,
            string? shortName,
            string? displayName,
            string? emailAddress,
            string? avatarPath,
            long? accountId,
            string? knownLanguage,
            IDomainEvent sourceEvent)
            : this(id, ownerId, shortName, displayName, emailAddress, avatarPath, accountId, knownLanguage)
        {
            CloneCommonProperties(sourceEvent);
        }
    }
}
