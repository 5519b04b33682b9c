/*
 * Asks to pin a workgroup for one owner at a time given by the caller.
 */
using TaskManager.Domain.Workgroups;
using TaskManager.EventSourcing.Commands;
using TaskManager.Common;
using TaskManager.Domain.Users;

namespace TaskManager.Application.WorkgroupsOrders;

public class PinWorkgroup : Command
{
    public Id<Workgroup> WorkgroupId { get; set; }
    public Id<User> OwnerUserId { get; set; }
    public DateTime PinnedAt { get; set; }
}
