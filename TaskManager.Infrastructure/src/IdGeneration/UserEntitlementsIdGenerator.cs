/*
 * Derives a user's entitlements id from the user id plus ':ue'; calls for one user repeat the same
 * id.
 */
using TaskManager.Common;
using TaskManager.Domain.Entitlements;
using TaskManager.Domain.Users;

namespace TaskManager.Infrastructure.IdGeneration;

public class UserEntitlementsIdGenerator  : IGenerateUserEntitlementsId
{
    public Id<UserEntitlements> Generate(Id<User> userId)
    {
        return $"{userId}:ue";
    }
}
