/*
 * Exposes whether an issue has been deleted.
 */
namespace TaskManager.Domain.Issues.Providers;

public interface IProvideIssueDeleteInfo
{
    bool IsDeleted { get; }
}
