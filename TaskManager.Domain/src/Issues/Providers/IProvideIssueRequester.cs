/*
 * Exposes the id of an issue's requester. This id is not nullable.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.Issues.Providers;

public interface IProvideIssueRequester
{
    Id<User> RequesterId { get; }
}
