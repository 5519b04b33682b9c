/*
 * Carries a member's removal from a workgroup with the editor and whether the removed member was
 * virtual, a flag that takes the place of V1's role.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Workgroups.Events.WorkgroupMemberRemoved;

public class WorkgroupMemberRemovedV2 : DomainEvent
{
    protected WorkgroupMemberRemovedV2() { }

    /// <summary>
    /// Arguments come as workgroup, editor, removed member and virtual flag, and each is stored
    /// unchanged.
    /// </summary>
    public WorkgroupMemberRemovedV2(Id<Workgroup> workgroupId, Id<User> editorId, Id<User> removedMemberUserId, bool isMemberVirtual)
    {
        WorkgroupId = workgroupId;
        EditorId = editorId;
        RemovedMemberUserId = removedMemberUserId;
        IsMemberVirtual = isMemberVirtual;
    }
    
    /// <summary>
    /// The chained constructor assigns the four properties before CloneCommonProperties is called
    /// with the source event.
    /// </summary>
    public WorkgroupMemberRemovedV2(Id<Workgroup> workgroupId, Id<User> editorId, Id<User> removedMemberUserId, bool isMemberVirtual, IDomainEvent sourceEvent) 
        : this(workgroupId, editorId, removedMemberUserId, isMemberVirtual)
    {
        CloneCommonProperties(sourceEvent);
    }
    
    public Id<User> RemovedMemberUserId { get; protected set; }
    public bool IsMemberVirtual { get; protected set; }
    public Id<Workgroup> WorkgroupId { get; protected set; }
    public Id<User> EditorId { get; protected set; }
}
