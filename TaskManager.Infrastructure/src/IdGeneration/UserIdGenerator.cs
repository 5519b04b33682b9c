/*
 * Makes user ids through the user-scoped ordered base, so each new id is the owning profile's user
 * id, a colon, then the next number.
 */
using TaskManager.Application;
using TaskManager.Common.IdGeneration;
using TaskManager.Domain.Users;

namespace TaskManager.Infrastructure.IdGeneration;
public class UserIdGenerator : UserScopedOrderedIdGenerator<User>, IGenerateUserId
{
    public UserIdGenerator(UserProfile owner, IGenerateIdentifier idGenerator) 
        : base(owner, idGenerator)
    {
    }
}
