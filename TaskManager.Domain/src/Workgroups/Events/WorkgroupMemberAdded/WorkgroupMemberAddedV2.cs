/*
 * Carries a member added to a workgroup, with the editor and whether the member is virtual. A
 * second constructor also takes a source event.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Workgroups.Events.WorkgroupMemberAdded;

public class WorkgroupMemberAddedV2 : DomainEvent
{
    protected WorkgroupMemberAddedV2() { }
    
    /// <summary>
    /// Arguments come as workgroup, editor, member and virtual flag, and unlike V1 no role is
    /// recorded.
    /// </summary>
    public WorkgroupMemberAddedV2(Id<Workgroup> workgroupId, Id<User> editorUserId, Id<User> memberUserId, bool isMemberVirtual)
    {
        WorkgroupId = workgroupId;
        MemberUserId = memberUserId;
        IsMemberVirtual = isMemberVirtual;
        EditorId = editorUserId;
    }

    /// <summary>
    /// CloneCommonProperties runs only after the chained constructor has set all four properties.
    /// </summary>
    public WorkgroupMemberAddedV2(Id<Workgroup> workgroupId, Id<User> editorUserId, Id<User> memberUserId, bool isMemberVirtual, IDomainEvent sourceEvent)
        : this(workgroupId, editorUserId, memberUserId, isMemberVirtual)
    {
        CloneCommonProperties(sourceEvent);
    }
    
    public Id<Workgroup> WorkgroupId { get; protected set; }
    public Id<User> MemberUserId { get; protected set; }
    public bool IsMemberVirtual { get; protected set; }
    public Id<User> EditorId { get; protected set; }
}
