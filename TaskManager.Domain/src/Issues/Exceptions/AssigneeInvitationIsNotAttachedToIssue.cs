/*
 * Invalid-object-state error with a fixed message and no arguments, for an assignee invitation not
 * attached to an issue.
 */
using TaskManager.Common.Exceptions;

namespace TaskManager.Domain.Issues.Exceptions;

public class AssigneeInvitationIsNotAttachedToIssue : InvalidObjectState
{
    public AssigneeInvitationIsNotAttachedToIssue()
        : base("Assignee invitation is not attached to issue")
    {
    }
}
