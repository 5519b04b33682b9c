/*
 * Read-only struct tagging a user id as the previous requester. Its constructor is private, so
 * outside code can set the id only through WithUserId.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.Issues.Events.RequesterSet;

public readonly struct PreviousRequester
{
    public Id<User> UserId { get; }

    private PreviousRequester(Id<User> userId)
    {
        UserId = userId;
    }
    public static PreviousRequester WithUserId(Id<User> userId) =>
        new (userId);
}
