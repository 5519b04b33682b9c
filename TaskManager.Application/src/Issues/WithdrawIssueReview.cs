/*
 * Withdraws an issue's review on behalf of the assignee and passes the change on. The handler
 * loads the issue, checks that the editor is a collaborator and gets the editor's assignee role.
 * It withdraws the review, logs that in the activity stream, and saves the issue and then the
 * stream. It then moves the issue to its next lifecycle stage, synchronizes project issue data and
 * reports the withdrawal, with the resulting stage, to the list assignation service.
 */
using TaskManager.Application.Collaborators;
using TaskManager.Application.IssueActivities;
using TaskManager.Application.IssueListsAssignations;
using TaskManager.Application.Projects;
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Domain.Issues.Providers;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Issues;

public class WithdrawIssueReview : Command
{
    public Id<Domain.Issues.Issue> Id { get; set; }
    public Id<User> EditorId { get; set; }
}

public class WithdrawIssueReviewHandler : IHandleCommand<WithdrawIssueReview>
{
    private readonly IIssuesRepository _issues;
    private readonly ICollaboratorsRepository _collaborators;
    private readonly IUserRolesRepository _userRoles;
    private readonly IMoveIssueToNextLifecycleStageService _moveIssueToNextLifecyclesStageService;
    private readonly IIssueActivityStreamRepository _activityStreams;
    private readonly ISynchronizeProjectIssueData _projectIssueDataService;
    private readonly IssueListsAssignationService _issueListsAssignationService;

    public WithdrawIssueReviewHandler(IIssuesRepository issues,
                                      ICollaboratorsRepository collaborators,
                                      IUserRolesRepository userRoles,
                                      IMoveIssueToNextLifecycleStageService moveIssueToNextLifecyclesStageService,
                                      IIssueActivityStreamRepository activityStreams,
                                      ISynchronizeProjectIssueData projectIssueDataService,
                                      IssueListsAssignationService issueListsAssignationService)
    {
        _issues = issues;
        _collaborators = collaborators;
        _userRoles = userRoles;
        _moveIssueToNextLifecyclesStageService = moveIssueToNextLifecyclesStageService;
        _activityStreams = activityStreams;
        _projectIssueDataService = projectIssueDataService;
        _issueListsAssignationService = issueListsAssignationService;
    }

    public void Handle(WithdrawIssueReview command)
    {
        var issue = _issues.GetById(command.Id);

        // The lookup only guards the command, so a missing collaborator fails before any change.
        Assert.ArgumentNotNull<ArgumentRequired>(_collaborators.GetByUserId(command.EditorId), "editor");
        
        var activityStream = _activityStreams.GetForIssue(command.Id);

        // Unlike SetIssueInfiniteDelayHandler, this handler withdraws the review without first
        // testing that the state is WaitingForReview.
        var assignee = _userRoles.GetIssueAssignee(command.EditorId, command.Id);
        issue.WithdrawReview(assignee);
        activityStream.AddReviewWithdrawn(assignee.UserId);
        
        // Both saves happen unconditionally and before the stage move, which then works on the
        // same issue instance after its withdrawal has been saved.
        _issues.Save(issue, command);
        _activityStreams.Save(activityStream, command);
        
        // ApplicationTime.UtcNow is read separately here and for ReviewWithdrawn, so the two calls
        // can receive slightly different times.
        var moveResult = _moveIssueToNextLifecyclesStageService.MoveToNextStage(
                                                                                command,
                                                                                command.EditorId,
                                                                                issue,
                                                                                ApplicationTime.UtcNow);

        _projectIssueDataService.Synchronize(issue, command);

        _issueListsAssignationService.ReviewWithdrawn(command.EditorId, issue, moveResult.CurrentStage, ApplicationTime.UtcNow, command);
    }
}
