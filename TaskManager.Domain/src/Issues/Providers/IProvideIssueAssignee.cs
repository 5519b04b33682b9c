/*
 * Exposes the id of an issue's assignee. This id is not nullable.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.Issues.Providers;

public interface IProvideIssueAssignee
{
    Id<User> AssigneeId { get; }
}
