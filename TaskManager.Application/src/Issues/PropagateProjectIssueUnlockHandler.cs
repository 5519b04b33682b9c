/*
 * Applies an unlock coming from a project to an issue and to the records tied to it, saving each
 * under the same command. The issue is unlocked and saved first, then any pending assignee
 * invitation. Next comes the editor's lifecycle, which is either loaded and unlocked or supplied
 * fresh, and is then moved to Soon or to its next stage. After that the issue lists assignation is
 * told the resulting stage, and finally the editor's notifications are unlocked. A missing issue
 * ends the handling with nothing changed.
 */
using Services = TaskManager.Domain.Issues.Services;
using Activity = TaskManager.Domain.IssueActivities;

namespace TaskManager.Application.Issues;

using TaskManager.Common;
using TaskManager.Common.Date;
using EventSourcing.Commands;
using Domain.Issues;
using Projects;
using IssueListsAssignations;

[Obsolete("Left for backward compatibility")]
public class PropagateProjectIssueUnlockHandler : IHandleCommand<PropagateProjectIssueUnlock>
{
    private readonly IIssuesRepository _issues;
    private readonly IssueLifecycles.IIssueLifecyclesRepository _issuesLifecycles;
    /// <summary>
    /// Supplies a lifecycle when the editor has none stored; Handle saves such a supplied lifecycle
    /// only if its stage then moves.
    /// </summary>
    private readonly IssueLifecycles.IProvideIssueLifecycle _issueLifecycleProvider;
    /// <summary>
    /// Derives the help request id from an issue id, so the help request is found by issue without
    /// any stored reference.
    /// </summary>
    private readonly Domain.IssueHelpRequests.IGenerateIssueHelpRequestId _helpRequestsIds;
    private readonly IssueHelpRequests.IIssueHelpRequestsRepository _helpRequests;
    private readonly IssueNotifications.IIssueNotificationsRepository _issuesNotifications;
    private readonly IIssueAssigneeInvitationRepository _assigneeInvitations;
    private readonly IHandleUserLocalTime _userTimeService;
    private readonly IssueListsAssignations.IssueListsAssignationService _issueListsAssignationService;

    public PropagateProjectIssueUnlockHandler(
        IIssuesRepository issues,
        IssueLifecycles.IIssueLifecyclesRepository issuesLifecycles,
        IssueLifecycles.IProvideIssueLifecycle issueLifecycleProvider,
        Domain.IssueHelpRequests.IGenerateIssueHelpRequestId helpRequestsIds,
        IssueHelpRequests.IIssueHelpRequestsRepository helpRequests,
        IssueNotifications.IIssueNotificationsRepository issuesNotifications,
        IIssueAssigneeInvitationRepository assigneeInvitations,
        IHandleUserLocalTime userTimeService,
        IssueListsAssignations.IssueListsAssignationService issueListsAssignationService)
    {
        _issues = issues;
        _issuesLifecycles = issuesLifecycles;
        _issueLifecycleProvider = issueLifecycleProvider;
        _helpRequestsIds = helpRequestsIds;
        _helpRequests = helpRequests;
        _issuesNotifications = issuesNotifications;
        _assigneeInvitations = assigneeInvitations;
        _userTimeService = userTimeService;
        _issueListsAssignationService = issueListsAssignationService;
    }

    public void Handle(PropagateProjectIssueUnlock command)
    {
        var issue = _issues.GetById(command.IssueId);
        if (issue == null)
        {
            // An unknown issue is ignored instead of failing, and no related record is touched.
            return;
        }

        issue.Unlock(command.EditorId, command.Lock);
        _issues.Save(issue, command);

        // Only an invitation that is still pending gets unlocked.
        if (issue.PendingAssigneeInvitationId.HasValue)
        {
            var assgineeInvitation = _assigneeInvitations.GetById(issue.PendingAssigneeInvitationId.Value);
            assgineeInvitation.Unlock(command.UnlockedAt);
            _assigneeInvitations.Save(assgineeInvitation, command);
        }

        // Two flags decide whether the lifecycle is saved: the first is set when a stored
        // lifecycle was unlocked, the second when its stage moved. A freshly supplied lifecycle is
        // therefore saved only when the second one is set.
        var issueLifecycleChanged = false;
        var shouldSaveIssueLifecycle = false;
        var issueLifecycle = this._issuesLifecycles.GetForIssue(command.EditorId, issue.Id);
        if (issueLifecycle != null)
        {
            issueLifecycle.Unlock(command.EditorId, command.Lock);
            issueLifecycleChanged = true;
        }
        else
        {
            issueLifecycle = _issueLifecycleProvider.ProvideFor(command.EditorId, issue.Id, issue);
        }

        var helpRequest = _helpRequests.GetById(
            this._helpRequestsIds.GenerateForIssue(command.IssueId));

        // A pending help request forces the lifecycle to Soon unless it is already there;
        // otherwise it takes its normal next step. For example, a lifecycle already at Soon with
        // help requested falls to the else branch, and MoveToNextStage decides.
        if (helpRequest != null && helpRequest.HelpRequested &&
            issueLifecycle.Stage != Domain.IssueLifecycles.IssueLifecycleStage.Soon)
        {
            issueLifecycle.MoveToSoon(
                _userTimeService,
                command.EditorId,
                command.IssueId,
                issue,
                TaskManager.Common.ApplicationTime.UtcNow);

            shouldSaveIssueLifecycle = true;
        }
        else
        {
            if (issueLifecycle.MoveToNextStage(
                    _userTimeService,
                    command.EditorId,
                    issue,
                    TaskManager.Common.ApplicationTime.UtcNow).StageChanged)
            {
                shouldSaveIssueLifecycle = true;
            }
        }

        if (issueLifecycleChanged || shouldSaveIssueLifecycle)
        {
            _issuesLifecycles.Save(issueLifecycle, command);
        }

        // Gets the stage after any move, so the lists see the stage that follows the unlock; this
        // call runs even when the lifecycle was not saved.
        _issueListsAssignationService.IssueUnlocked(
            command.EditorId,
            issue,
            issueLifecycle.Stage,
            command.UnlockedAt,
            command);

        // Notifications are loaded only for the editor; when no record exists this step is
        // skipped.
        var issueNotifications = _issuesNotifications.GetForIssue(command.EditorId, issue.Id);
        if (issueNotifications != null)
        {
            issueNotifications.Unlock(command.EditorId, command.Lock);
            _issuesNotifications.Save(issueNotifications, command);
        }
    }
}
