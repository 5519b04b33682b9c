/*
 * Activates an issue whose time-based delay has run out, acting as the editing user's assignee
 * role. The handler loads the issue, the editing collaborator and that assignee role. It stops
 * unless the delay is time-based and the issue agrees to activate for the given deadline.
 * Otherwise it saves the issue, records the activation, moves the issue to its next stage, syncs
 * project data and updates list assignations with the stage returned.
 */
using TaskManager.EventSourcing.Commands;
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Domain;
using TaskManager.Domain.IssueActivities;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.Application.Collaborators;
using TaskManager.Application.IssueActivities;
using TaskManager.Application.IssueListsAssignations;
using TaskManager.Application.Projects;

namespace TaskManager.Application.Issues;

public class ActivateIssueAfterDelay : Command
{
    public Id<Issue> IssueId { get; set; } = default!;

    public Id<User> EditorId { get; set; } = default!;
    
    public DateTime DelayDeadline { get; set; }
}

public class ActivateIssueAfterDelayHandler : IHandleCommand<ActivateIssueAfterDelay>
{
    private readonly IIssuesRepository _issues;
    private readonly ICollaboratorsRepository _collaborators;
    private readonly IMoveIssueToNextLifecycleStageService _moveIssueToNextLifecyclesStageService;
    private readonly IUserRolesRepository _userRoles;
    private readonly IIssueActivityStreamRepository _activityStreams;
    private readonly ISynchronizeProjectIssueData _projectIssueDataService;
    private readonly IssueListsAssignationService _issueListsAssignationService;

    public ActivateIssueAfterDelayHandler(
        IIssuesRepository issues,
        ICollaboratorsRepository collaborators,
        IMoveIssueToNextLifecycleStageService moveIssueToNextLifecyclesStageService,
        IUserRolesRepository userRoles,
        IIssueActivityStreamRepository activityStreams,
        ISynchronizeProjectIssueData projectIssueDataService,
        IssueListsAssignationService issueListsAssignationService)
    {
        _issues = issues;
        _collaborators = collaborators;
        _moveIssueToNextLifecyclesStageService = moveIssueToNextLifecyclesStageService;
        _userRoles = userRoles;
        _activityStreams = activityStreams;
        _projectIssueDataService = projectIssueDataService;
        _issueListsAssignationService = issueListsAssignationService;
    }

    public void Handle(ActivateIssueAfterDelay command)
    {
        var issue = _issues.GetById(command.IssueId);

        var editor = _collaborators.GetByUserId(command.EditorId);

        // A missing collaborator fails here with ArgumentRequired before the issue is changed.
        Assert.ArgumentNotNull<ArgumentRequired>(editor, nameof(editor));

        var assignee = _userRoles.GetIssueAssignee(command.EditorId, command.IssueId);

        // Only a TimeBasedDelay qualifies; an issue with no delay (null) or with another kind of
        // delay returns without saving.
        if (issue.Delay is not TimeBasedDelay)
            return;

        // ActivateAfterDelay reports whether activation took place; false ends the handler with
        // nothing saved or recorded.
        if (!issue.ActivateAfterDelay(assignee, command.DelayDeadline))
            return;
            
        _issues.Save(issue, command);
        
        var activityStream = _activityStreams.GetForIssue(command.IssueId);
             
        // The activity is attributed to the assignee role's user id, not to the editor
        // collaborator.
        activityStream.AddIssueActivatedAfterDelay(assignee.UserId);
        
        _activityStreams.Save(activityStream, command);
        
        var moveToNextStageResult = _moveIssueToNextLifecyclesStageService
            .MoveToNextStage(command, command.EditorId, issue, ApplicationTime.UtcNow);
        
        _projectIssueDataService
            .Synchronize(issue, command);

        _issueListsAssignationService.ActivatedAfterDelay(editor.UserId, issue,
            moveToNextStageResult.CurrentStage, ApplicationTime.UtcNow, command);
    }
}
