/*
 * Sets an issue's due date. The time part of the command's date is turned into the project's
 * DateOnly type. Any time-based delay ending after the new due date is removed first. The issue is
 * saved and the change logged only when the issue holds mutating events. The stage move, project
 * sync, activity save and list notification run in every case.
 */
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Common.Types;
using DateOnly = TaskManager.Common.Types.DateOnly;
using TaskManager.Domain;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Issues.Providers;
using TaskManager.EventSourcing.Commands;
using TaskManager.Application.Collaborators;
using TaskManager.Application.IssueActivities;
using TaskManager.Application.IssueListsAssignations;
using TaskManager.Application.Projects;
using TaskManager.Domain.Collaborators;
using TaskManager.Domain.IssueActivities;

namespace TaskManager.Application.Issues;

public class SetIssueDueDateHandler : IHandleCommand<SetIssueDueDate>
{
    private readonly IIssuesRepository _issues;
    private readonly ICollaboratorsRepository _collaborators;
    private readonly IMoveIssueToNextLifecycleStageService _moveIssueToNextLifecyclesStageService;
    private readonly IIssueActivityStreamRepository _activityStreams;
    private readonly ISynchronizeProjectIssueData _projectIssueDataService;
    private readonly IssueListsAssignationService _issueListsAssignationService;

    public SetIssueDueDateHandler(
        IIssuesRepository issues,
        ICollaboratorsRepository collaborators,
        IMoveIssueToNextLifecycleStageService moveIssueToNextLifecyclesStageService,
        IIssueActivityStreamRepository activityStreams,
        ISynchronizeProjectIssueData projectIssueDataService,
        IssueListsAssignationService issueListsAssignationService)
    {
        _issues = issues;
        _collaborators = collaborators;
        _moveIssueToNextLifecyclesStageService = moveIssueToNextLifecyclesStageService;
        _activityStreams = activityStreams;
        _projectIssueDataService = projectIssueDataService;
        _issueListsAssignationService = issueListsAssignationService;
    }

    public void Handle(SetIssueDueDate command)
    {
        var issue = _issues.GetById(command.Id);
        var editor = _collaborators.GetByUserId(command.EditorId);
        Assert.ArgumentNotNull<ArgumentRequired>(editor, "editor");
        var editorId = editor.UserId;
        var dueDate = DateOnly.ExtractFromDatetime(command.DueDate);
        var activityStream = _activityStreams.GetForIssue(command.Id);
        // Read before SetDueDate so the activity entry can show both the old and the new date.
        var oldDueDate = issue.DueDate;

        // A delay running past the new due date is dropped. For example, a delay to the 15th with
        // a due date of the 10th is removed, while a delay to the 10th is kept.
        if (issue.Delay is TimeBasedDelay timeBasedDelay && dueDate < timeBasedDelay.DelayTo)
        {
            issue.RemoveDelay(editor);
        }

        issue.SetDueDate(editor, dueDate);
        // No pending mutating events means nothing to persist or log, as when the same due date is
        // set again.
        if (issue.MutatingEvents.Any())
        {
            _issues.Save(issue, command);
            activityStream.AddDueDateSet(editor.UserId, dueDate, oldDueDate);
        }

        // Runs even when nothing was saved above; its resulting stage goes to DueDateSet.
        var result = _moveIssueToNextLifecyclesStageService.MoveToNextStage(command, editorId, issue, ApplicationTime.UtcNow);
        _projectIssueDataService.Synchronize(issue, command);
        _activityStreams.Save(activityStream, command);
        _issueListsAssignationService.DueDateSet(command.EditorId, issue, result.CurrentStage, ApplicationTime.UtcNow, command);
    }
}
