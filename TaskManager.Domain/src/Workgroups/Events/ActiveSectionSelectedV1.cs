/*
 * Event recording which section a workgroup treats as its active section. Workgroup's creating
 * constructor raises it for the predefined active section, and its handler copies SectionId into
 * ActiveSectionId. The four-argument constructor also fills the inherited EventId and OccuredAt.
 */
using TaskManager.Common;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Workgroups.Events;

public class ActiveSectionSelectedV1 : DomainEvent
{
    public Id<WorkgroupSection> SectionId { get; protected set; }
    public Id<Workgroup> WorkgroupId { get; protected set; }

    // for json deserialization
    protected ActiveSectionSelectedV1() { }
    
    public ActiveSectionSelectedV1(Id<Workgroup> workgroupId, Id<WorkgroupSection> sectionId)
    {
        WorkgroupId = workgroupId;
        SectionId = sectionId;
    }

    public ActiveSectionSelectedV1(Id<Workgroup> workgroupId, Id<WorkgroupSection> sectionId, long eventId, DateTime occurredAt)
    {
        EventId = eventId;
        OccuredAt = occurredAt;
        
        WorkgroupId = workgroupId;
        SectionId = sectionId;
    }
}
