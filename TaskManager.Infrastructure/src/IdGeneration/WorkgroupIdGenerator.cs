/*
 * Makes workgroup ids through the user-scoped ordered base: the owner's user id, a colon, then the
 * next generated number.
 */
using TaskManager.Application;
using TaskManager.Common.IdGeneration;
using TaskManager.Domain.Workgroups;

namespace TaskManager.Infrastructure.IdGeneration;

public class WorkgroupIdGenerator : UserScopedOrderedIdGenerator<Workgroup>, IGenerateWorkgroupId
{
    public WorkgroupIdGenerator(UserProfile owner, IGenerateIdentifier idGenerator) : base(owner, idGenerator)
    {
    }
}
