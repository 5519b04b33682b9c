/*
 * Asks to unpin a workgroup for one owner; no time is carried.
 */
using TaskManager.Domain.Workgroups;
using TaskManager.EventSourcing.Commands;
using TaskManager.Common;
using TaskManager.Domain.Users;

namespace TaskManager.Application.WorkgroupsOrders;

public class UnpinWorkgroup : Command
{
    public Id<Workgroup> WorkgroupId { get; set; }
    public Id<User> OwnerUserId { get; set; }
}
