/*
 * Failure raised when FinalizeManagementModeChange finds no pending mode, or one different from
 * the requested mode. The message names the user.
 */
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.IssuesManagementModes.Exceptions;

public class CannotFinishNotPendingIssuesManagementModeChange : InvalidObjectState
{
    public CannotFinishNotPendingIssuesManagementModeChange(Id<User> userId) : 
        base($"Cannot finish not pending issues management mode change for user {userId}")
    {
    }
}
