/*
 * Read-only struct tagging a user id as an assignee, so the compiler rejects it where another
 * role's type is expected.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.Issues.Events.RequesterSet;

public readonly struct Assignee
{
    public Id<User> UserId { get; }

    public Assignee(Id<User> value)
    {
        UserId = value;
    }

    public static Assignee WithUserId(Id<User> userId) =>
        new (userId);
}
