/*
 * Exposes the management mode that applies to an issue.
 */
using TaskManager.Domain.IssuesManagementModes;

namespace TaskManager.Domain.Issues.Providers;

public interface IProvideManagementMode
{
    ManagementMode ManagementMode { get; }
}
