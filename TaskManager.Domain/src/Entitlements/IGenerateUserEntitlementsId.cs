/*
 * Generates a user's entitlements id from that user's id, through the shared identifier contract.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.Entitlements;

public interface IGenerateUserEntitlementsId : IGenerateEntityIdentifier
{
    public Id<UserEntitlements> Generate(Id<User> userId);
}
