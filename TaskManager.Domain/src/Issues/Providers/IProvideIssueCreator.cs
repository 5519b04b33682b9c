/*
 * Exposes the id of the user who created an issue.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.Issues.Providers;

public interface IProvideIssueCreator
{
    Id<User> CreatorId { get; }
}
