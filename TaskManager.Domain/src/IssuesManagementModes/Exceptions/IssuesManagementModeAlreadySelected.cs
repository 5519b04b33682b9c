/*
 * Failure raised when InitializeManagementModeChange asks for the mode that is already current;
 * the message includes the user id.
 */
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.IssuesManagementModes.Exceptions;

public class IssuesManagementModeAlreadySelected : InvalidObjectState
{
    public IssuesManagementModeAlreadySelected(Id<User> userId) : 
        base($"Requested issues management mode already selected for user {userId}")
    {
    }
}
