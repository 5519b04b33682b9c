/*
 * Read-only struct tagging a user id as an editor, so the compiler rejects it where another role's
 * type is expected.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.Issues.Events.RequesterSet;

public readonly struct Editor
{
    public Id<User> UserId { get; }

    public Editor(Id<User> value)
    {
        UserId = value;
    }

    public static Editor WithUserId(Id<User> userId) =>
        new (userId);
}
