/*
 * Derives a user's removal requests id from the user id plus ':urr'; repeated calls for one user
 * give the same id.
 */
using TaskManager.Common;
using TaskManager.Domain.UserRemovals;
using TaskManager.Domain.Users;

namespace TaskManager.Infrastructure.IdGeneration;

public class UserRemovalRequestsIdGenerator : IGenerateUserRemovalRequestsId
{
    public Id<UserRemovalRequests> GenerateForUser(Id<User> userId)
    {
        return $"{userId}:urr";
    }
}
