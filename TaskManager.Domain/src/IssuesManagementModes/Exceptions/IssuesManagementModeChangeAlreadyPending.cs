/*
 * Failure raised when InitializeManagementModeChange runs while an earlier request has not been
 * finalized; the message names the user.
 */
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.IssuesManagementModes.Exceptions;

public class IssuesManagementModeChangeAlreadyPending : InvalidObjectState
{
    public IssuesManagementModeChangeAlreadyPending(Id<User> userId) : 
        base($"Issues management mode change already pending for user {userId}")
    {
    }
}
