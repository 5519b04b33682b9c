/*
 * Removes a workgroup from its owner's pinned order. Unlike pinning, it never creates an order: an
 * owner with none returns early, and a save happens only when Unpin returns true.
 */
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.WorkgroupsOrders;

public class UnpinWorkgroupHandler : IHandleCommand<UnpinWorkgroup>
{
    private readonly IWorkgroupsOrderRepository _workgroupsOrders;

    public UnpinWorkgroupHandler(IWorkgroupsOrderRepository workgroupsOrders)
    {
        _workgroupsOrders = workgroupsOrders;
    }

    public void Handle(UnpinWorkgroup command)
    {
        var workgroupsOrder = _workgroupsOrders.GetForOwner(command.OwnerUserId);
        if (workgroupsOrder == null)
        {
            return;
        }

        if (workgroupsOrder.Unpin(command.WorkgroupId))
        {
            _workgroupsOrders.Save(workgroupsOrder, command);
        }
    }
}
