/*
 * Carries a workgroup's rename with both the old and new names and the editor.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Workgroups.Events.WorkgroupNameChanged;

public class WorkgroupNameChangedV1 : DomainEvent
{
    protected WorkgroupNameChangedV1() { }
    
    /// <summary>
    /// The editor comes first, and the id parameter fills WorkgroupId.
    /// </summary>
    public WorkgroupNameChangedV1(Id<User> editorId, Id<Workgroup> id, string oldName, string newName)
    {
        EditorId = editorId;
        WorkgroupId = id;
        OldName = oldName;
        NewName = newName;
    }
    
    public string NewName { get; protected set; }
    public string OldName { get; protected set; }
    public Id<Workgroup> WorkgroupId { get; protected set; }
    public Id<User> EditorId { get; protected set; }
} 
