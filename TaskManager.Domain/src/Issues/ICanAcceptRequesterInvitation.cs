/*
 * Capability carrying the id of a user who may accept a requester invitation.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.Issues;

public interface ICanAcceptRequesterInvitation
{
    Id<User> UserId { get; }
}
