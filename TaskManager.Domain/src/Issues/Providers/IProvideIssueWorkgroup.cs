/*
 * Exposes the id of an issue's workgroup, which may be null.
 */
using TaskManager.Common;
using TaskManager.Domain.Workgroups;

namespace TaskManager.Domain.Issues.Providers;

public interface IProvideIssueWorkgroup
{
    Id<Workgroup>? WorkgroupId { get; }
}
