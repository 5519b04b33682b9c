/*
 * Brings stored workgroup events up to their current versions when workgroup history is read back.
 * Member added and removed events gain a false flag in their V2 form. Each V1 or V2 workgroup
 * creation expands into five events: the V3 creation, followed by the creation and selection of an
 * "Active" section and then of a "Resolved" section. The four section events take new ids from the
 * generator and the source event's OccuredAt, and the switch returns null for any event it does
 * not list.
 */
using TaskManager.Domain.Workgroups;
using TaskManager.Domain.Workgroups.Events;
using TaskManager.Domain.Workgroups.Events.WorkgroupCreated;
using TaskManager.Domain.Workgroups.Events.WorkgroupIssueAssigneeInvitationCreated;
using TaskManager.Domain.Workgroups.Events.WorkgroupMemberAdded;
using TaskManager.Domain.Workgroups.Events.WorkgroupMemberRemoved;
using TaskManager.EventSourcing;

namespace TaskManager.Infrastructure.DomainEventsUpcasting;

public partial class WorkgroupUpcastingService : EventsUpcastingService<Workgroup>
{
    protected override IReadOnlyCollection<IEvent> Upcast(IEvent @event, IGenerateNextEventId eventIdGenerator)
    {
        return @event switch
        {
            WorkgroupIssueAssigneeInvitationCreatedV1 v1 => Upcast(v1),
            WorkgroupMemberAddedV1 v1 => Upcast(v1),
            WorkgroupMemberRemovedV1 v1 => Upcast(v1),
            WorkgroupCreatedV1 v1 => Upcast(v1, eventIdGenerator),
            WorkgroupCreatedV2 v2 => Upcast(v2, eventIdGenerator),
            _ => null
        };
    }

    private IReadOnlyCollection<IEvent> Upcast(WorkgroupMemberAddedV1 v1)
    {
        return
        [
            new WorkgroupMemberAddedV2(v1.WorkgroupId, v1.EditorId, v1.MemberUserId, false, v1)
        ];
    }
    
    private IReadOnlyCollection<IEvent> Upcast(WorkgroupMemberRemovedV1 v1)
    {
        return
        [
            new WorkgroupMemberRemovedV2(v1.WorkgroupId, v1.EditorId, v1.RemovedMemberUserId, false, v1)
        ];
    }
    
    /// <summary>
    /// The avatar color comes from WorkgroupAvatarColorSelector.Select applied to the workgroup id,
    /// whereas the V2 overload copies the stored color.
    /// </summary>
    private IReadOnlyCollection<IEvent> Upcast(WorkgroupCreatedV1 v1, IGenerateNextEventId eventIdGenerator)
    {
        // The section ids come from PredefinedSections.Defaults rather than the generator; the
        // "Resolved" section is registered under the completed-section id and selected as the
        // completed section.
        var activeSectionId = PredefinedSections.Defaults.ActiveSectionId;
        var resolvedSectionId = PredefinedSections.Defaults.CompletedSectionId;
        // The order is the creation event first, then each section's creation followed by its
        // selection, with one GetNextId call per section event, four in all.
        return
        [
            new WorkgroupCreatedV3(v1.CreatorId, v1.Id, v1.Name, WorkgroupAvatarColorSelector.Select(v1.Id), v1), 
            new SectionCreatedV1(v1.CreatorId, v1.Id, activeSectionId, "Active", false, false, eventIdGenerator.GetNextId(v1), v1.OccuredAt),
            new ActiveSectionSelectedV1(v1.Id, activeSectionId, eventIdGenerator.GetNextId(v1), v1.OccuredAt),
            new SectionCreatedV1(v1.CreatorId, v1.Id, resolvedSectionId, "Resolved", false, false, eventIdGenerator.GetNextId(v1), v1.OccuredAt),
            new CompletedSectionSelectedV1(v1.Id, resolvedSectionId, eventIdGenerator.GetNextId(v1), v1.OccuredAt),
        ];
    }
    
    private IReadOnlyCollection<IEvent> Upcast(WorkgroupCreatedV2 v2, IGenerateNextEventId eventIdGenerator)
    {
        var activeSectionId = PredefinedSections.Defaults.ActiveSectionId;
        var resolvedSectionId = PredefinedSections.Defaults.CompletedSectionId;
        return
        [
            new WorkgroupCreatedV3(v2.CreatorId, v2.Id, v2.Name, v2.AvatarColor, v2), 
            new SectionCreatedV1(v2.CreatorId, v2.Id, activeSectionId, "Active", false, false, eventIdGenerator.GetNextId(v2), v2.OccuredAt),
            new ActiveSectionSelectedV1(v2.Id, activeSectionId, eventIdGenerator.GetNextId(v2), v2.OccuredAt),
            new SectionCreatedV1(v2.CreatorId, v2.Id, resolvedSectionId, "Resolved", false, false, eventIdGenerator.GetNextId(v2), v2.OccuredAt),
            new CompletedSectionSelectedV1(v2.Id, resolvedSectionId, eventIdGenerator.GetNextId(v2), v2.OccuredAt),
        ];
    }
}
