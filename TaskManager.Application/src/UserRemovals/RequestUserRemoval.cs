/*
 * Command naming the user to remove and the request time; its only constructor is protected, so
 * only subclasses or reflection instantiate it.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;

namespace TaskManager.Application.UserRemovals;

using EventSourcing.Commands;

public class RequestUserRemoval : Command
{
    [Obsolete("Left for backward compatibility")]
    protected RequestUserRemoval()
    {
    }

    public Id<User> RemovingUserId { get; set; }
    public DateTime RequestedAt { get; set; }
}
