/*
 * Invalid-object-state error stating that the given issue already has a pending assignee
 * invitation.
 */
using TaskManager.Common;
using TaskManager.Common.Exceptions;

namespace TaskManager.Domain.Issues.Exceptions;

public class AssigneeAlreadyInvited : InvalidObjectState
{
    public AssigneeAlreadyInvited(Id<Issue> issueId)
        : base($"There is pending assignee invitation for issue {issueId}")
    {
    }
}
