/*
 * Event recording a language the user knows and when it was last used. User stores a culture name
 * here and treats the language with the latest LastUsed as the current one.
 */
using TaskManager.Common;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Users.Events.UserKnownLanguageSaved
{
    public class UserKnownLanguageSavedV1 : DomainEvent
    {
        public Id<User> OwnerUserId { get; protected set; }

        public string Language { get; protected set; }

        public DateTime LastUsed { get; protected set; }

        public UserKnownLanguageSavedV1()
        {
        }

        public UserKnownLanguageSavedV1(Id<User> ownerUserId, string language, DateTime lastUsed)
        {
            OwnerUserId = ownerUserId;
            Language = language;
            LastUsed = lastUsed;
        }
    }
}
