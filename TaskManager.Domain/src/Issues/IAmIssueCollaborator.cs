/*
 * Base role for issue collaborators, identified only by a user id.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.Issues;

public interface IAmIssueCollaborator
{
    Id<User> UserId { get; }
}
