/*
 * Obsolete payload for a member removed from a workgroup, carrying the removed user, the editor
 * and the member's role. It has no public constructor.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Workgroups.Events.WorkgroupMemberRemoved;

[Obsolete("Use WorkgroupMemberRemovedV2 instead")]
public class WorkgroupMemberRemovedV1 : DomainEvent
{
    protected WorkgroupMemberRemovedV1() { }
    
    public Id<User> RemovedMemberUserId { get; protected set; }
    public Id<Workgroup> WorkgroupId { get; protected set; }
    public Id<User> EditorId { get; protected set; }
    
    [Obsolete("Left for backward compatibility")]
    public WorkgroupMemberRole RemovedMemberRole { get; protected set; }
}
