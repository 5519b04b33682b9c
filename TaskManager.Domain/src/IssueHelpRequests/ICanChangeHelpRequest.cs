/*
 * Capability carrying the id of a user who may change an issue's help request.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.IssueHelpRequests;

public interface ICanChangeHelpRequest
{
    Id<User> UserId { get; }
}
