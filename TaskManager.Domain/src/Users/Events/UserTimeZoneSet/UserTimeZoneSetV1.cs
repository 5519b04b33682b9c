/*
 * Event setting a user's time zone to a name checked by AssertUserTimeZone. User raises it only
 * when the value changes, and replay copies it into TimeZone.
 */
using TaskManager.Common;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Users.Events.UserTimeZoneSet
{
    public class UserTimeZoneSetV1 : DomainEvent
    {
        public Id<User> OwnerUserId { get; protected set; }

        public string TimeZone { get; protected set; }

        public UserTimeZoneSetV1()
        {
        }

        public UserTimeZoneSetV1(Id<User> ownerUserId, string timeZone)
        {
            OwnerUserId = ownerUserId;
            TimeZone = timeZone;
        }
    }
}
