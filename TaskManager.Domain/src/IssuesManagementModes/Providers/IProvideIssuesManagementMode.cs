/*
 * Exposes the management mode currently in effect.
 */
namespace TaskManager.Domain.IssuesManagementModes.Providers;

public interface IProvideIssuesManagementMode
{
    public ManagementMode CurrentManagementMode { get; }
}
