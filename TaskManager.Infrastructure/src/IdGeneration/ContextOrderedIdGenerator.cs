/*
 * Makes Context ids through the user-scoped ordered base: the owner's user id, a colon, then the
 * next generated number.
 */
using TaskManager.Application;
using TaskManager.Common.IdGeneration;
using TaskManager.Domain.Contexts;

namespace TaskManager.Infrastructure.IdGeneration;

public class ContextOrderedIdGenerator : UserScopedOrderedIdGenerator<Context>, IGenerateContextId
{
    public ContextOrderedIdGenerator(UserProfile owner, IGenerateIdentifier idGenerator) 
        : base(owner,idGenerator)
    {
    }
}
