using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;
#pragma warning disable CS0612 // Type or member is obsolete

namespace TaskManager.Domain.Workgroups.Events.WorkgroupMemberAdded;

[Obsolete("Use WorkgroupMemberAddedV2 instead")]
public class WorkgroupMemberAddedV1 : DomainEvent
{
    protected WorkgroupMemberAddedV1() { }
    
    public Id<Workgroup> WorkgroupId { get; protected set; }
    public Id<User> MemberUserId { get; protected set; }
    public Id<User> EditorId { get; protected set; }
    
    /// <summary>
    /// Still read from old stored events, though V2 carries no role.
    /// </summary>
    [Obsolete("Left for backward compatibility")]
    public WorkgroupMemberRole Role { get; protected set; }
}
