/*
 * Handles the move-to-today command by checking that the issue exists and is not deleted, and that
 * the user's list assignation for it includes the "Unplanned" list. Only then does it ask the
 * lifecycle provider for the user's lifecycle and move it to today at the current application
 * time. The lifecycle is saved with the command only when the move reports a stage change. Each
 * earlier failed check returns without an error.
 */
using System;
using System.Linq;
using TaskManager.Application.Issues;
using TaskManager.Application.IssueLifecycles;
using TaskManager.Common;
using TaskManager.Common.Date;
using TaskManager.Domain.Issues;
using TaskManager.Domain.IssueLifecycles;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.IssueListsAssignations;

public class AssignUnplannedIssueToTodayHandler : IHandleCommand<AssignUnplannedIssueToToday>
{
    private readonly IIssueListsAssignationRepository _issueListsAssignations;
    private readonly IIssueLifecyclesRepository _lifecycles;
    private readonly IProvideIssueLifecycle _lifecycleProvider;
    private readonly IIssuesRepository _issues;
    private readonly IHandleUserLocalTime _userTimeService;

    public AssignUnplannedIssueToTodayHandler(
        IIssueListsAssignationRepository issueListsAssignations,
        IIssueLifecyclesRepository lifecycles,
        IProvideIssueLifecycle lifecycleProvider,
        IIssuesRepository issues,
        IHandleUserLocalTime userTimeService)
    {
        _issueListsAssignations = issueListsAssignations;
        _lifecycles = lifecycles;
        _lifecycleProvider = lifecycleProvider;
        _issues = issues;
        _userTimeService = userTimeService;
    }

    public void Handle(AssignUnplannedIssueToToday command)
    {
        var issue = _issues.GetById(command.IssueId);

        // A null issue makes the comparison null != false, which is true, so both missing and
        // deleted issues exit here.
        if (issue?.IsDeleted != false)
            return;

        var assignation = _issueListsAssignations.GetForIssue(command.OwnerUserId, command.IssueId);

        // The command is ignored when there is no assignation or when the assignation no longer
        // lists "Unplanned".
        if (assignation is null || !assignation.AssignedLists.Contains("Unplanned"))
            return;

        var lifecycle = _lifecycleProvider.ProvideFor(command.OwnerUserId, command.IssueId, issue);

        var result = lifecycle.MoveToToday(
            _userTimeService,
            command.OwnerUserId,
            command.IssueId,
            issue,
            ApplicationTime.UtcNow);

        // Nothing is saved when the lifecycle's stage did not change.
        if (!result.StageChanged)
            return;

        _lifecycles.Save(lifecycle, command);
    }
}
