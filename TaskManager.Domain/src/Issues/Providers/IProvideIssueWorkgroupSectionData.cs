/*
 * Adds an optional workgroup section id to the workgroup and state views it extends.
 */
using TaskManager.Common;
using TaskManager.Domain.Workgroups;

namespace TaskManager.Domain.Issues.Providers;

public interface IProvideIssueWorkgroupSectionData : IProvideIssueWorkgroup, IProvideIssueState
{
    Id<WorkgroupSection>? WorkgroupSectionId { get; }
}
