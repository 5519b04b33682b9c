/*
 * Invalid-permissions error saying the provided user is not the pending assignee of the issue
 * named by its id.
 */
using TaskManager.Common;
using TaskManager.Common.Exceptions;

namespace TaskManager.Domain.Issues.Exceptions;

public class PendingAssigneeRequired : InvalidPermissions
{
    public PendingAssigneeRequired(Id<Issue> issueId)
        : base($"Provided user is not pending assignee for {issueId}")
    {
    }
}
