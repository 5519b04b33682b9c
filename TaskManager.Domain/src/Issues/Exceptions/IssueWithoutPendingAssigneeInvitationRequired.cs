/*
 * Invalid-operation error with a fixed message requiring an issue that has no pending assignee
 * invitation.
 */
using TaskManager.Common.Exceptions;

namespace TaskManager.Domain.Issues.Exceptions;

public class IssueWithoutPendingAssigneeInvitationRequired : InvalidOperation
{
    public IssueWithoutPendingAssigneeInvitationRequired()
        : base("Issue without pending assignee invitation required")
    {
    }
}
