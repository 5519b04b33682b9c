/*
 * Carries a new avatar path for a workgroup and the user who set it.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Workgroups.Events;

public class WorkgroupAvatarPathSetV1 : DomainEvent
{
    /// <summary>
    /// The workgroup identifier is named Id here, not WorkgroupId as in the section events.
    /// </summary>
    public Id<Workgroup> Id { get; protected set; }
    public Id<User> EditorUserId { get; protected set; }
    public string AvatarPath { get; protected set; }
    
    protected WorkgroupAvatarPathSetV1() { }
    
    public WorkgroupAvatarPathSetV1(Id<Workgroup> id, Id<User> editorUserId, string avatarPath)
    {
        Id = id;
        EditorUserId = editorUserId;
        AvatarPath = avatarPath;
    }
}
