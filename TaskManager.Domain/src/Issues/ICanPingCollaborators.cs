/*
 * Capability carrying the id of a user who may ping collaborators.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.Issues;

public interface ICanPingCollaborators
{
    Id<User> UserId { get; }
}
