/*
 * Declines an issue's review for its requester. The editor must exist as a collaborator. The
 * review is declined on the issue and recorded in its activity stream, and both are saved. The
 * issue is then moved on in its lifecycle and its project data is synchronised.
 */
using TaskManager.Application.Collaborators;
using TaskManager.Application.IssueActivities;
using TaskManager.Application.Projects;
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Issues;

public class DeclineIssueReviewHandler(
    IIssuesRepository issues,
    ICollaboratorsRepository collaborators,
    IUserRolesRepository userRoles,
    IMoveIssueToNextLifecycleStageService moveIssueToNextLifecyclesStageService,
    IIssueActivityStreamRepository activityStreams,
    ISynchronizeProjectIssueData projectIssueDataService)
    : IHandleCommand<DeclineIssueReview>
{
    public void Handle(DeclineIssueReview command)
    {
        var issue = issues.GetById(command.Id);
        Assert.ArgumentNotNull<ArgumentRequired>(collaborators.GetByUserId(command.EditorId), "editor");
        var activityStream = activityStreams.GetForIssue(command.Id);
        // The editor is resolved in the requester role, and that role object is what DeclineReview
        // receives.
        var userRole = userRoles.GetIssueRequester(command.EditorId, command.Id);
        issue.DeclineReview(userRole);
        activityStream.AddReviewDeclined(userRole.UserId, issue.AssigneeId);
        issues.Save(issue, command);
        activityStreams.Save(activityStream, command);
        // The lifecycle move and project synchronisation come after both saves and receive the
        // same, already modified issue object.
        moveIssueToNextLifecyclesStageService.MoveToNextStage(command, command.EditorId, issue, ApplicationTime.UtcNow);
        projectIssueDataService.Synchronize(issue, command);
    }
}
