/*
 * Carries a section's new name in a workgroup, with the editor and the time it was set; the
 * previous name is not recorded.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Workgroups.Events;

public class SectionNameSetV1 : DomainEvent
{
    public Id<Workgroup> WorkgroupId { get; protected set; }
    public Id<User> EditorId { get; protected set; }
    public Id<WorkgroupSection> SectionId { get; protected set; }
    public string Name { get; protected set; }
    public DateTime SetAt { get; protected set; }
    
    protected SectionNameSetV1() { }
    
    /// <summary>
    /// Arguments come as workgroup, editor, section, name and time, and each is stored unchanged.
    /// </summary>
    public SectionNameSetV1(Id<Workgroup> workgroupId, Id<User> editorId, Id<WorkgroupSection> sectionId, string name, DateTime setAt)
    {
        WorkgroupId = workgroupId;
        EditorId = editorId;
        SectionId = sectionId;
        Name = name;
        SetAt = setAt;
    }
}
