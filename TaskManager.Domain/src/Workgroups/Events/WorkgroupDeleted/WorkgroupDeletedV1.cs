/*
 * Carries the deletion of a workgroup and the user who deleted it, with no deletion time of its
 * own.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Workgroups.Events.WorkgroupDeleted;

public class WorkgroupDeletedV1 : DomainEvent
{
    protected WorkgroupDeletedV1() { }
    
    public WorkgroupDeletedV1(Id<Workgroup> id, Id<User> editorUserId)
    {
        Id = id;
        EditorId = editorUserId;
    }
    
    public Id<Workgroup> Id { get; protected set; }
    public Id<User> EditorId { get; protected set; }
}
