/*
 * Carries the removal of a section from a workgroup, with the user who made the change and the
 * deletion time.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Workgroups.Events;

public class SectionDeletedV1 : DomainEvent
{
    public Id<Workgroup> WorkgroupId { get; protected set; }
    public Id<User> EditorId { get; protected set; }
    public Id<WorkgroupSection> SectionId { get; protected set; }
    public DateTime DeletedAt { get; protected set; }
    
    protected SectionDeletedV1() { }
    
    /// <summary>
    /// Stores each argument unchanged, and DeletedAt is whatever time the caller passes.
    /// </summary>
    public SectionDeletedV1(Id<Workgroup> workgroupId, Id<User> editorId, Id<WorkgroupSection> sectionId, DateTime deletedAt)
    {
        WorkgroupId = workgroupId;
        EditorId = editorId;
        SectionId = sectionId;
        DeletedAt = deletedAt;
    }
}
