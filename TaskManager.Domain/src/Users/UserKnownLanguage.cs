/*
 * Mutable record of one language and its last-use time, with the default language taken from
 * UserLanguage. UpdateLastUsed overwrites the time without checking that it is later.
 */
using TaskManager.Common;
using TaskManager.Common.Language;

namespace TaskManager.Domain.Users
{
    public class UserKnownLanguage
    {
        public static readonly string DefaultLanguage = UserLanguage.DefaultLanguage;

        public string Language { get; protected set; }

        public DateTime LastUsed { get; protected set; }

        protected UserKnownLanguage()
        {
        }

        public UserKnownLanguage(string language, DateTime lastUsed)
        {
            Language = language;
            LastUsed = lastUsed;
        }

        public void UpdateLastUsed(DateTime lastUsed)
        {
            LastUsed = lastUsed;
        }
    }
}
