/*
 * Declares a generator of workgroups order identifiers that takes no arguments.
 */
using TaskManager.Common;

namespace TaskManager.Domain.WorkgroupsOrders {
    public interface IGenerateWorkgroupsOrderId : IGenerateEntityIdentifier {
        Id<WorkgroupsOrder> GenerateForOwner();
    }
}
