/*
 * Exposes a workgroup's identifier together with the identifiers of its predefined active and
 * completed sections.
 */
using TaskManager.Common;

namespace TaskManager.Domain.Workgroups {
    public interface IProvidePredefinedWorkgroupSections {
        Id<Workgroup> Id { get; }
        Id<WorkgroupSection> ActiveSectionId { get; }
        Id<WorkgroupSection> CompletedSectionId { get; }
    }
}
