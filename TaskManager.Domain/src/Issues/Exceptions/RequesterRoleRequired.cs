/*
 * Invalid-permissions error naming both the user and the issue when that user does not hold the
 * requester role.
 */
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.Issues.Exceptions;

public class RequesterRoleRequired : InvalidPermissions
{
    public RequesterRoleRequired(Id<User> userId, Id<Issue> issueId)
        : base($"User {userId} is not in requester role for {issueId}")
    {
    }
}
