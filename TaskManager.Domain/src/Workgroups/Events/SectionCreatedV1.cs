/*
 * Carries the creation of a section inside a workgroup: its creator, its identifier and name, and
 * the IsEditable and IsSortable flags as given. Both public constructors fill the same payload,
 * and the longer one also sets the inherited EventId and OccuredAt.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Workgroups.Events;

public class SectionCreatedV1 : DomainEvent
{
    public Id<User> CreatorId { get; protected set; }
    public Id<Workgroup> WorkgroupId { get; protected set; }
    public Id<WorkgroupSection> SectionId { get; protected set; }
    public string Name { get; protected set; }
    public bool IsEditable { get; protected set; }
    public bool IsSortable { get; protected set; }
    
    protected SectionCreatedV1() { }
    
    /// <summary>
    /// Does not touch EventId or OccuredAt, so they keep whatever DomainEvent gives them.
    /// </summary>
    public SectionCreatedV1(Id<User> creatorId, Id<Workgroup> workgroupId, Id<WorkgroupSection> sectionId, string name, bool isEditable, bool isSortable)
    {
        CreatorId = creatorId;
        WorkgroupId = workgroupId;
        SectionId = sectionId;
        Name = name;
        IsEditable = isEditable;
        IsSortable = isSortable;
    }
    
    // Backward compatibility
    public SectionCreatedV1(Id<User> creatorId, Id<Workgroup> workgroupId, Id<WorkgroupSection> sectionId, string name, bool isEditable, bool isSortable, long eventId, DateTime occurredAt)
    {
        // Assigning these inherited members here rebuilds an event with the identifier and time
        // passed in.
        EventId = eventId;
        OccuredAt = occurredAt;
        CreatorId = creatorId;
        WorkgroupId = workgroupId;
        SectionId = sectionId;
        Name = name;
        IsEditable = isEditable;
        IsSortable = isSortable;
    }
}
