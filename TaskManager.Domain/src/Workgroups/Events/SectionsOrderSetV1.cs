/*
 * Carries the order of a workgroup's sections by turning the ordered list passed in into a map
 * from section identifier to position.
 */
using TaskManager.Common;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Workgroups.Events;

public class SectionsOrderSetV1 : DomainEvent
{
    public Id<Workgroup> WorkgroupId { get; protected set; }
    public IReadOnlyDictionary<Id<WorkgroupSection>, int> SectionsOrder { get; protected set; }
    
    protected SectionsOrderSetV1() { }

    public SectionsOrderSetV1(Id<Workgroup> workgroupId, IReadOnlyList<Id<WorkgroupSection>> orderedSections)
    {
        WorkgroupId = workgroupId;
        // Positions start at 1, so sections [A, B, C] become {A: 1, B: 2, C: 3}. An empty list
        // gives an empty map, and a repeated identifier makes ToDictionary throw
        // ArgumentException.
        SectionsOrder = orderedSections.Select((x, i) => new { Id = x, Order = i + 1 }).ToDictionary(x => x.Id, x => x.Order);
    }
    
    // Backward compatibility
    public SectionsOrderSetV1(Id<Workgroup> workgroupId, IReadOnlyList<Id<WorkgroupSection>> orderedSections, long eventId, DateTime occurredAt)
    {
        EventId = eventId;
        OccuredAt = occurredAt;
        WorkgroupId = workgroupId;
        // Builds the same 1-based map as the shorter constructor.
        SectionsOrder = orderedSections.Select((x, i) => new { Id = x, Order = i + 1 }).ToDictionary(x => x.Id, x => x.Order);
    }
}
