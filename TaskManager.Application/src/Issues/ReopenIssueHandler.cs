/*
 * Handles reopening an issue through the reopen service, which decides how the reopen applies and
 * writes activity entries into a stream loaded beforehand. The issue is saved only when the
 * service reports a change. The lifecycle is advanced, project data is synchronized and the
 * activity stream is saved on every call. List assignments are notified last, with the lifecycle
 * stage that results.
 */
using TaskManager.Application.Collaborators;
using TaskManager.Application.IssueActivities;
using TaskManager.Application.IssueListsAssignations;
using TaskManager.Application.Projects;
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Domain.Issues;
using TaskManager.EventSourcing.Commands;
using TaskManager.Application.IssueLifecycles;

namespace TaskManager.Application.Issues;

public class ReopenIssueHandler : IHandleCommand<ReopenIssue>
{
    private readonly IIssuesRepository _issues;
    private readonly ICollaboratorsRepository _collaborators;
    private readonly IMoveIssueToNextLifecycleStageService _moveIssueToNextLifecyclesStageService;
    private readonly IUserRolesRepository _userRoles;
    private readonly IIssueActivityStreamRepository _activityStream;
    private readonly IReopenIssue _issueReopenService;
    private readonly ISynchronizeProjectIssueData _projectIssueDataService;
    private readonly IssueListsAssignationService _issueListsAssignationService;

    public ReopenIssueHandler(IIssuesRepository issues, ICollaboratorsRepository collaborators,
        IMoveIssueToNextLifecycleStageService moveIssueToNextLifecyclesStageService, IUserRolesRepository userRoles,
        IIssueActivityStreamRepository activityStream, IReopenIssue issueReopenService, ISynchronizeProjectIssueData projectIssueDataService,
        IssueListsAssignationService issueListsAssignationService)
    {
        _issues = issues;
        _collaborators = collaborators;
        _moveIssueToNextLifecyclesStageService = moveIssueToNextLifecyclesStageService;
        _userRoles = userRoles;
        _activityStream = activityStream;
        _issueReopenService = issueReopenService;
        _projectIssueDataService = projectIssueDataService;
        _issueListsAssignationService = issueListsAssignationService;
    }

    public void Handle(ReopenIssue command)
    {
        Issue issue = _issues.GetById(command.Id);

        Assert.ArgumentNotNull<ArgumentRequired>(_collaborators.GetByUserId(command.EditorId), "editor");

        IAmIssueCollaborator editor = _userRoles.GetIssueCollaborator(command.EditorId, command.Id);
        // Loaded before the reopen attempt because the service appends its entries to this
        // instance. It is saved below even when no entry was added.
        var activityStream = _activityStream.GetForIssue(command.Id);

        // ReopenedAt, or UtcNow when it is absent, is the time handed to the reopen logic.
        if (_issueReopenService.TryReopenIssue(editor, issue, command.ReopenedAt ?? ApplicationTime.UtcNow, activityStream))
        {
            _issues.Save(issue, command);
        }

        // Uses the current UTC time rather than ReopenedAt.
        var task = _moveIssueToNextLifecyclesStageService.MoveToNextStage(command, command.EditorId, issue, ApplicationTime.UtcNow);

        _projectIssueDataService.Synchronize(issue, command);

        _activityStream.Save(activityStream, command);

        _issueListsAssignationService.IssueReopened(command.EditorId, issue, task.CurrentStage, ApplicationTime.UtcNow, command);
    }
}
