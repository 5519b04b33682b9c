/*
 * Earlier creation event for a user stream, marked through IInitializeStream as an event that
 * starts a stream. ShortName is initialised with null! so the non-nullable property needs no value
 * until a constructor or loader sets it. It lacks the known language that UserCreatedV2 carries.
 */
using TaskManager.Common;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Users.Events.UserCreated
{
    public class UserCreatedV1 : DomainEvent, IInitializeStream
    {
        public Id<User> Id { get; protected set; }

        public Id<User> OwnerId { get; protected set; }

        public string? DisplayName { get; protected set; }

        public string? EmailAddress { get; protected set; }

        public string? AvatarPath { get; protected set; }

        public string ShortName { get; protected set; } = null!;

        public long? AccountId { get; protected set; }

        protected UserCreatedV1() { }

        /// <summary>
        /// Marked obsolete in favour of UserCreatedV2, which adds KnownLanguage.
        /// </summary>
        [Obsolete("Use UserCreatedV2")]
        public UserCreatedV1(
            Id<User> id,
            Id<User> ownerId,
            string shortName,
            string? displayName,
            string? emailAddress,
            string? avatarPath,
            long? accountId
        )
        {
            Id = id;
            OwnerId = ownerId;
            DisplayName = displayName;
            EmailAddress = emailAddress;
            AvatarPath = avatarPath;
            ShortName = shortName;
            AccountId = accountId;
        }
    }
}
