/*
 * Pins a workgroup in its owner's order, creating the order on first use. It always saves the
 * order, even when the pin changes nothing.
 */
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.WorkgroupsOrders;

public class PinWorkgroupHandler : IHandleCommand<PinWorkgroup>
{
    private readonly IWorkgroupsOrderRepository _workgroupsOrders;

    public PinWorkgroupHandler(IWorkgroupsOrderRepository workgroupsOrders)
    {
        _workgroupsOrders = workgroupsOrders;
    }

    public void Handle(PinWorkgroup command)
    {
        var workgroupsOrder = _workgroupsOrders.GetOrCreateForOwner(command.OwnerUserId);
        workgroupsOrder.Pin(command.WorkgroupId, command.PinnedAt);
        _workgroupsOrders.Save(workgroupsOrder, command);
    }
}
