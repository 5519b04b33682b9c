/*
 * Derives a user's engagement id from the user id plus ':uep'; the same user gets the same id.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.Domain.UsersEngagement;

namespace TaskManager.Infrastructure.IdGeneration;

public class UserEngagementIdGenerator : IGenerateUserEngagementId
{
    public Id<UserEngagement> GenerateForUser(Id<User> userId)
    {
        return $"{userId}:uep";
    }
}
