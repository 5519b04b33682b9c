/*
 * Lets an editor dismiss the notification of an assignee invitation. The editor's collaborator
 * record is loaded and passed on without a null check. A missing invitation is skipped through the
 * null-conditional call. The invitation is saved only when DismissNotification returns true, so a
 * call that reports no change writes nothing.
 */
using TaskManager.Application.Collaborators;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Issues;

public class DismissIssueAssigneeInvitationNotificationHandler : IHandleCommand<DismissIssueAssigneeInvitationNotification>
{
    private readonly ICollaboratorsRepository _collaborators;
    private readonly IIssueAssigneeInvitationRepository _issueAssigneeInvitations;

    public DismissIssueAssigneeInvitationNotificationHandler(IIssueAssigneeInvitationRepository issueAssigneeInvitations, ICollaboratorsRepository collaborators)
    {
        _issueAssigneeInvitations = issueAssigneeInvitations;

        _collaborators = collaborators;
    }

    public void Handle(DismissIssueAssigneeInvitationNotification command)
    {
        var editor = _collaborators.GetByUserId(command.EditorId);
            
        var invitation = _issueAssigneeInvitations.GetById(command.InvitationId);

        if (invitation?.DismissNotification(editor) == true)
        {
            _issueAssigneeInvitations.Save(invitation, command);
        }
    }
}
