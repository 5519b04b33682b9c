/*
 * Command carrying a user id and a time zone string; both are set by the public constructor and
 * cannot be changed from outside.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Users;

public class SetUserTimeZone : Command
{
    public SetUserTimeZone(
        Id<User> userId, 
        string timeZone)
    {
        UserId = userId;
        TimeZone = timeZone;
    }

    protected SetUserTimeZone() { }

    public Id<User> UserId { get; protected set; }
    public string TimeZone{ get; protected set; }
}
