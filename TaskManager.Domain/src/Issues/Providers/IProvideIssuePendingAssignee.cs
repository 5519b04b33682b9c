/*
 * Exposes the id of an issue's pending assignee, which may be null.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.Issues.Providers;

public interface IProvideIssuePendingAssignee
{
    Id<User>? PendingAssigneeId { get; }
}
