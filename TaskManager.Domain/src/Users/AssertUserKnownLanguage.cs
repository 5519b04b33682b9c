/*
 * Validates a language code for a user's known language, but only for a real user, whose id equals
 * its owner id. For any other user the check returns at once.
 */
using System.Globalization;
using TaskManager.Common;
using TaskManager.Common.Exceptions;

namespace TaskManager.Domain.Users
{
    public static class AssertUserKnownLanguage
    {
        public static void Valid(string? language, Id<User> userId, Id<User> ownerUserId)
        {
            if (userId != ownerUserId)
            {
                return;
            }

            Assert.NotEmpty<InvalidOperation>(language, "Language can't be empty");
            // Besides being non-empty, the language must name a culture that
            // CultureInfo.GetCultureInfo can return.
            Assert.ArgumentNotNull<InvalidOperation>(CultureInfo.GetCultureInfo(language!), "Culture for language doesn't exists");
        }
    }
}
