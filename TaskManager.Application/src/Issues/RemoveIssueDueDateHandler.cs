/*
 * Handles clearing an issue's due date. The issue and the editor's collaborator record are loaded
 * and the removal is applied. The issue and a due-date-removed activity entry are saved only when
 * the removal produced mutating events. The lifecycle is advanced in every case, then project data
 * is synchronized and list assignments are notified with the resulting stage.
 */
using TaskManager.Application.Collaborators;
using TaskManager.Application.IssueActivities;
using TaskManager.Application.IssueListsAssignations;
using TaskManager.Application.IssueLifecycles;
using TaskManager.Application.Projects;
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Issues;

public class RemoveIssueDueDateHandler : IHandleCommand<RemoveIssueDueDate>
{
    private readonly IIssuesRepository _issuesRepository;
    private readonly ICollaboratorsRepository _collaboratorsRepository;
    private readonly IMoveIssueToNextLifecycleStageService _moveIssueToNextLifecyclesStageService;
    private readonly IIssueActivityStreamRepository _activityStreams;
    private readonly ISynchronizeProjectIssueData _projectIssueDataService;
    private readonly IssueListsAssignationService _issueListsAssignationService;

    public RemoveIssueDueDateHandler(IIssuesRepository issuesRepository, ICollaboratorsRepository collaboratorsRepository,
        IMoveIssueToNextLifecycleStageService moveIssueToNextLifecyclesStageService, IIssueActivityStreamRepository activityStreams,
        ISynchronizeProjectIssueData projectIssueDataService, IssueListsAssignationService issueListsAssignationService)
    {
        _issuesRepository = issuesRepository;
        _collaboratorsRepository = collaboratorsRepository;
        _moveIssueToNextLifecyclesStageService = moveIssueToNextLifecyclesStageService;
        _activityStreams = activityStreams;
        _projectIssueDataService = projectIssueDataService;
        _issueListsAssignationService = issueListsAssignationService;
    }

    public void Handle(RemoveIssueDueDate command)
    {
        var issue = _issuesRepository.GetById(command.Id);
        var collaborator = _collaboratorsRepository.GetByUserId(command.EditorId);

        Assert.ArgumentNotNull<ArgumentRequired>(collaborator, "editor");

        issue.RemoveDueDate(collaborator);

        // An empty MutatingEvents means the removal changed nothing, so neither the issue nor the
        // activity stream is written and no activity entry is added.
        if (issue.MutatingEvents.Any())
        {
            _issuesRepository.Save(issue, command);
            var stream = _activityStreams.GetForIssue(command.Id);
            stream.AddDueDateRemoved(command.EditorId);
            _activityStreams.Save(stream, command);
        }

        // Runs even when nothing changed, so the stage is recomputed on every call. Its
        // CurrentStage is what DueDateRemoved receives.
        var task = _moveIssueToNextLifecyclesStageService.MoveToNextStage(command, command.EditorId, issue, ApplicationTime.UtcNow);

        _projectIssueDataService.Synchronize(issue, command);

        _issueListsAssignationService.DueDateRemoved(command.EditorId, issue, task.CurrentStage, ApplicationTime.UtcNow, command);
    }
}
