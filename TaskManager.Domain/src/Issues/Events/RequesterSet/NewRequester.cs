/*
 * Read-only struct tagging a user id as the new requester, so the compiler rejects it where
 * another role's type is expected.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.Issues.Events.RequesterSet;

public readonly struct NewRequester
{
    public Id<User> UserId { get; }

    public NewRequester(Id<User> value)
    {
        UserId = value;
    }

    public static NewRequester WithUserId(Id<User> userId) =>
        new (userId);
}
