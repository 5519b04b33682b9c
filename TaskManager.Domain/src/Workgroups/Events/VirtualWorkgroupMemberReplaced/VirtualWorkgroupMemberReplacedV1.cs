/*
 * Carries the replacement of a virtual workgroup member by a real user, with the editor who made
 * the change.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Workgroups.Events.VirtualWorkgroupMemberReplaced;

public class VirtualWorkgroupMemberReplacedV1 : DomainEvent
{
    public Id<Workgroup> WorkgroupId { get; protected set; }
    public Id<User> VirtualMemberUserId { get; protected set; }
    public Id<User> RealMemberUserId { get; protected set; }
    /// <summary>
    /// Unlike the other properties, EditorId has a public setter, so any code can change it after
    /// construction.
    /// </summary>
    public Id<User> EditorId { get; set; }
    
    protected VirtualWorkgroupMemberReplacedV1() { }

    /// <summary>
    /// The editor comes first here, before the workgroup.
    /// </summary>
    public VirtualWorkgroupMemberReplacedV1(Id<User> editorId, Id<Workgroup> workgroupId, Id<User> virtualMemberUserId, Id<User> realMemberUserId)
    {
        EditorId = editorId;
        WorkgroupId = workgroupId;
        VirtualMemberUserId = virtualMemberUserId;
        RealMemberUserId = realMemberUserId;
    }
}
