/*
 * Removes a comment from an issue after checking that the editor is a collaborator and resolving
 * the editor's commentator role, then records the removal in the issue's activity stream.
 */
using TaskManager.Application.Collaborators;
using TaskManager.Application.IssueActivities;
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Issues;

public class DeleteCommentHandler(
    IIssuesRepository issues,
    ICollaboratorsRepository collaborators,
    IUserRolesRepository userRoles,
    IIssueActivityStreamRepository activityStreams)
    : IHandleCommand<DeleteComment>
{
    public void Handle(DeleteComment command)
    {
        var issue = issues.GetById(command.IssueId);
        Assert.ArgumentNotNull<ArgumentRequired>(collaborators.GetByUserId(command.EditorId), "collaborator");
        var userRole = userRoles.GetIssueCommentator(command.EditorId, command.IssueId);
        var comment = issue.GetComment(command.CommentId);
        // An unknown comment id returns without saving anything, though the collaborator check and
        // role lookup above have already run.
        if (comment is null)
        {
            return;
        }

        issue.RemoveComment(userRole, command.CommentId);
        // The issue is saved first; the activity stream is then loaded, given the removal and
        // saved separately.
        issues.Save(issue, command);
        var activityStream = activityStreams.GetForIssue(command.IssueId);
        activityStream.AddCommentRemoved(userRole.UserId, command.CommentId);
        activityStreams.Save(activityStream, command);
    }
}
