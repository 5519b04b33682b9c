/*
 * Builds an owner's workgroups order id as the owner's user id followed by ':order'; owner 'u1'
 * always gets 'u1:order'.
 */
using TaskManager.Application;
using TaskManager.Common;
using TaskManager.Domain.WorkgroupsOrders;

namespace TaskManager.Infrastructure.IdGeneration;

public class WorkgroupsOrderIdGenerator : UserScopedIdGenerator, IGenerateWorkgroupsOrderId
{
    public WorkgroupsOrderIdGenerator(UserProfile owner) : base(owner)
    {
    }

    public Id<WorkgroupsOrder> GenerateForOwner()
    {
        return BuildUserOwnedId<WorkgroupsOrder>("order");
    }
}
