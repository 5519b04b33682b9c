/*
 * Checks that a time zone is non-empty and that TimeZoneConverter can map it from an IANA name to
 * a Windows zone, raising InvalidOperation otherwise. It only runs when the user owns itself.
 */
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TimeZoneConverter;

namespace TaskManager.Domain.Users
{
    public static class AssertUserTimeZone
    {
        public static void Valid(string? timeZone, Id<User> userId, Id<User> ownerUserId)
        {
            if (userId != ownerUserId)
            {
                return;
            }

            Assert.NotEmpty<InvalidOperation>(timeZone, "Time zone cannot be empty");
            Assert.True<InvalidOperation>(TZConvert.TryIanaToWindows(timeZone, out _), "Invalid IANA time zone name");
        }
    }
}
