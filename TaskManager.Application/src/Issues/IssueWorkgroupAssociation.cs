/*
 * Pairs a workgroup with the issues list holding its section order; both are required at
 * initialization.
 */
using TaskManager.Domain.Issues;
using TaskManager.Domain.Workgroups;

namespace TaskManager.Application.Issues;

public class IssueWorkgroupAssociation
{
    public required Workgroup Workgroup { get; init; }
    public required IssuesList WorkgroupSectionOrder { get; init; }
}
