/*
 * Carries a change to a workgroup member's role, with the previous role, the new role and the
 * editor. It has only a protected constructor, so it is not built directly.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Workgroups.Events.WorkgroupMemberRoleChanged;

public class WorkgroupMemberRoleChangedV1 : DomainEvent
{
    protected WorkgroupMemberRoleChangedV1() { }
    
    public Id<Workgroup> WorkgroupId { get; protected set; }
    public Id<User> MemberUserId { get; protected set; }
    public Id<User> EditorId { get; protected set; }
    public WorkgroupMemberRole PreviousRole { get; protected set; }
    public WorkgroupMemberRole NewRole { get; protected set; }
}
