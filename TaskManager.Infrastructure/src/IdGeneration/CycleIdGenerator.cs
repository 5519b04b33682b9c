/*
 * Makes cycle ids through the user-scoped ordered base: the owner's user id, a colon, then the
 * next generated number.
 */
using TaskManager.Application;
using TaskManager.Common.IdGeneration;
using TaskManager.Domain.Cycles;

namespace TaskManager.Infrastructure.IdGeneration;

public class CycleIdGenerator : UserScopedOrderedIdGenerator<Cycle>, IGenerateCycleId
{
    public CycleIdGenerator(UserProfile owner, IGenerateIdentifier idGenerator) : base(owner, idGenerator)
    {
    }
}
