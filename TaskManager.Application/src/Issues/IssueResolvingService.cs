/*
 * Decides how an editor's resolve request affects an issue, depending on who the editor is. The
 * assignee, when not also the requester, cancels any open help request and sends the issue to
 * review. The requester detaches a pending assignee invitation, clears workgroup section ordering
 * and assignment, and resolves the issue directly. Anyone else gets an InvalidOperation error.
 * Activity entries are added to the passed stream, but nothing is saved here, so the caller must
 * persist the changed objects.
 */
using System;
using TaskManager.Common.Exceptions;
using TaskManager.Domain;
using TaskManager.Domain.Collaborators;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Issues.AssigneeInvitations;
using TaskManager.Domain.IssueActivities;
using TaskManager.Domain.IssueHelpRequests;
using TaskManager.Domain.Workgroups;

namespace TaskManager.Application.Issues;

using IssueHelpRequests = TaskManager.Domain.IssueHelpRequests.IssueHelpRequests;

public class IssueResolvingService : IResolveIssue
{
    public bool TryResolveIssue(Issue issue, DateTime resolvedAt, Collaborator editor,
        IAmIssueCollaborator editorCollaborationRole,
        IssueHelpRequests helpRequest,
        ICanChangeHelpRequest helpRequestEditor, IssueActivityStream activityStream,
        IssueAssigneeInvitation assigneeInvitation, IssueWorkgroupAssociation workgroupAssociation)
    {
        bool issueResolved = false;
        // only assignee may move the issue to review
        // only if the issue isn't his own
        if (issue.AssigneeId == editor.UserId && issue.RequesterId != editor.UserId)
        {
            if (helpRequest != null && helpRequest.CancelHelpRequest(helpRequestEditor))
            {
                activityStream.AddHelpRequestedCancelled(editor.UserId, issue.RequesterId, issue.AssigneeId);
            }

            if (issue.MoveToReview((editorCollaborationRole as IAmIssueAssignee), resolvedAt))
            {
                activityStream.AddMovedToReview(editor.UserId, issue.RequesterId);
                // True is reported only when MoveToReview signals a change; cancelling a help
                // request alone leaves the result false.
                issueResolved = true;
            }
        }
        else if(issue.RequesterId == editor.UserId) // requester may resolve in reaction to review or directly
        {
            var requestCollaborationRole = editorCollaborationRole as IAmIssueRequester;
            if (assigneeInvitation != null)
            {
                if (issue.WorkgroupSectionId.HasValue)
                {
                    // The ! only suppresses the nullable warning; WorkgroupId is expected to have
                    // a value whenever a section id is set.
                    issue.RemoveWorkgroupSectionAssignation(requestCollaborationRole.UserId, issue.WorkgroupId!.Value, resolvedAt);
                }

                activityStream.AddAssigneeInvitationCancelled(requestCollaborationRole.UserId, assigneeInvitation.DesignatedAcceptorUserId);
                assigneeInvitation.Revert(requestCollaborationRole);
                issue.DetachAssigneeInvitation(requestCollaborationRole, assigneeInvitation);
            }
            
            // Both the association and its section order may be null, and the null-conditional
            // chain then skips the removal.
            workgroupAssociation?.WorkgroupSectionOrder?.RemoveOrderForIssue(editor, issue.Id);
            if (workgroupAssociation?.Workgroup != null)
            {
                issue.RemoveWorkgroupSectionAssignation(requestCollaborationRole.UserId, workgroupAssociation.Workgroup.Id, resolvedAt);
            }
            
            if (issue.Resolve(requestCollaborationRole, resolvedAt))
            {
                activityStream.AddIssueResolved(requestCollaborationRole.UserId);
                issueResolved = true;
            }
        }
        else
        {
            throw new InvalidOperation("Unknown operation");
        }

        return issueResolved;
    }
}
