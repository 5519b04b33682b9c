/*
 * Capability carrying the id of a user who may change the requester.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.Issues;

public interface ICanChangeRequester
{
    Id<User> UserId { get; }
}
