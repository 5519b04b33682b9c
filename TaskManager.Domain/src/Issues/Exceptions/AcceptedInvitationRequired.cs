/*
 * Invalid-operation error whose message says the given assignee invitation is not accepted, with
 * the invitation id written into the text.
 */
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Domain.Issues.AssigneeInvitations;

namespace TaskManager.Domain.Issues.Exceptions;

public class AcceptedInvitationRequired : InvalidOperation
{
    public AcceptedInvitationRequired(Id<IssueAssigneeInvitation> invitationId)
        : base($"Invitation {invitationId} is not accepted")
    {
    }
}
