/*
 * Serves as the base for user-owned ids: it captures the owner's id Value once, and each built id
 * is that value, a colon, then the given part.
 */
using TaskManager.Application;
using TaskManager.Common;

namespace TaskManager.Infrastructure.IdGeneration;

public abstract class UserScopedIdGenerator
{
    private readonly string _ownerId;

    protected UserScopedIdGenerator(UserProfile owner)
    {
        _ownerId = owner.UserId.Value;
    }

    protected Id<T> BuildUserOwnedId<T>(string id)
    {
        return new Id<T>(_ownerId+":"+id);
    }
}
