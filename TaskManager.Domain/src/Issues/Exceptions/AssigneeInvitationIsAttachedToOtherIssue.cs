/*
 * Invalid-object-state error naming an assignee invitation and the issue it is already attached
 * to, passed as two separate constructor arguments in that order.
 */
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Domain.Issues.AssigneeInvitations;

namespace TaskManager.Domain.Issues.Exceptions;

public class AssigneeInvitationIsAttachedToOtherIssue : InvalidObjectState
{
    public AssigneeInvitationIsAttachedToOtherIssue(Id<IssueAssigneeInvitation> invitationId, Id<Issue> issueId)
        : base($"Assignee invitation {invitationId} is already attached to issue {issueId}")
    {
    }
}
