/*
 * Handles a command that detaches an issue from its repeating cycle, then brings the issue's
 * lifecycle stage and dependent data into line. Handle loads the issue, checks that the editor is
 * a known collaborator, resolves the editor's cycle-manager role, applies the removal and saves
 * the issue before any lifecycle work. Whether the issue was completed is read before the removal,
 * and that earlier state chooses between moving the lifecycle to today and advancing it to its
 * next stage. Project issue data is synchronized and list assignments are notified last, using the
 * stage that was reached.
 */
using TaskManager.Application.Collaborators;
using TaskManager.Application.IssueListsAssignations;
using TaskManager.Application.IssueLifecycles;
using TaskManager.Application.Projects;
using TaskManager.Common;
using TaskManager.Common.Date;
using TaskManager.Common.Exceptions;
using TaskManager.Domain.IssueLifecycles;
using TaskManager.Domain.Issues;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Issues;

public class RemoveIssueCycleHandler : IHandleCommand<RemoveIssueCycle>
{
    private readonly IIssuesRepository _issues;
    private readonly ICollaboratorsRepository _collaborators;
    private readonly IMoveIssueToNextLifecycleStageService _moveIssueToNextLifecyclesStageService;
    private readonly IProvideIssueLifecycle _issueLifecycleProvider;
    private readonly IIssueLifecyclesRepository _issueLifecycles;
    private readonly IUserRolesRepository _userRoles;
    private readonly IHandleUserLocalTime _userTimeService;
    private readonly ISynchronizeProjectIssueData _projectIssueDataService;
    private readonly IssueListsAssignationService _issueListsAssignationService;

    public RemoveIssueCycleHandler(IIssuesRepository issues, ICollaboratorsRepository collaborators,
        IMoveIssueToNextLifecycleStageService moveIssueToNextLifecyclesStageService, IProvideIssueLifecycle issueLifecycleProvider,
        IIssueLifecyclesRepository issueLifecycles, IUserRolesRepository userRoles, IHandleUserLocalTime userTimeService,
        ISynchronizeProjectIssueData projectIssueDataService, IssueListsAssignationService issueListsAssignationService)
    {
        _issues = issues;
        _collaborators = collaborators;
        _moveIssueToNextLifecyclesStageService = moveIssueToNextLifecyclesStageService;
        _issueLifecycleProvider = issueLifecycleProvider;
        _issueLifecycles = issueLifecycles;
        _userRoles = userRoles;
        _userTimeService = userTimeService;
        _projectIssueDataService = projectIssueDataService;
        _issueListsAssignationService = issueListsAssignationService;
    }

    public void Handle(RemoveIssueCycle command)
    {
        var issue = _issues.GetById(command.IssueId);

        // The collaborator record is only checked for null and then dropped; the role that
        // performs the edit comes from the user-roles repository below.
        Assert.ArgumentNotNull<ArgumentRequired>(_collaborators.GetByUserId(command.EditorId), "editor");

        // Read before RemoveCycle so the branch below depends on the state the issue had when the
        // command arrived, not on anything the removal changes.
        var isIssueCompleted = issue.State == IssueState.Completed;

        var editor = _userRoles.GetIssueCycleManager(command.EditorId, command.IssueId);
            
        issue.RemoveCycle(editor);

        _issues.Save(issue, command);

        IssueLifecycleStage currentLifecycleStage;
        // For an issue that was completed, the lifecycle is moved to today rather than advanced.
        // It is saved only when the stage actually changed, so an unchanged lifecycle writes
        // nothing.
        if (isIssueCompleted)
        {
            var lifecycle = _issueLifecycleProvider.ProvideFor(command.EditorId, issue.Id, issue);
            var result = lifecycle.MoveToToday(_userTimeService, command.EditorId, issue.Id, issue, ApplicationTime.UtcNow);
            currentLifecycleStage = result.CurrentStage;
            if (result.StageChanged)
            {
                _issueLifecycles.Save(lifecycle, command);
            }
        }
        else
        {
            // Every other state goes through the shared stage-advancing service. Its CurrentStage
            // is the stage passed to the list assignation call below.
            currentLifecycleStage = _moveIssueToNextLifecyclesStageService.MoveToNextStage(command, command.EditorId, issue, ApplicationTime.UtcNow).CurrentStage;
        }

        _projectIssueDataService.Synchronize(issue, command);

        // Receives the stage from whichever branch ran, together with a fresh reading of
        // ApplicationTime.UtcNow.
        _issueListsAssignationService.CycleRemoved(command.EditorId, issue, currentLifecycleStage, ApplicationTime.UtcNow, command);
    }
}
