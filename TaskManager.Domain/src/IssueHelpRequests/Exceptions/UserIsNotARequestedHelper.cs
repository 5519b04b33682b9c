/*
 * Invalid-operation error that ProvideHelp throws when the editor is not the pending helper. The
 * message names both the user and the issue.
 */
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.IssueHelpRequests.Exceptions;

public class UserIsNotARequestedHelper: InvalidOperation
{
    public UserIsNotARequestedHelper(Id<Issue> issueId, Id<User> userUd) : base($"User {userUd} is not a requested helper for issue {issueId}") { }
}
