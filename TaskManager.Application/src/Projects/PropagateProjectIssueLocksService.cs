/*
 * Applies a project's issue lock and unlock events to the aggregates tied to each issue. Events
 * are replayed in time order; for each one the issue is loaded, locked or unlocked, and saved,
 * followed by any pending assignee invitation and the acting user's notification. Locking also
 * locks the user's lifecycle if one exists. Unlocking unlocks or creates a lifecycle for the user
 * and then moves it to a new stage, forced to Soon when help is requested. Both paths end by
 * telling IssueListsAssignationService the lifecycle stage, and every save uses the caller's
 * command.
 */
using TaskManager.Application.Issues;
using TaskManager.Application.IssueLifecycles;
using TaskManager.Application.IssueListsAssignations;
using TaskManager.Application.IssueNotifications;
using TaskManager.Application.IssueHelpRequests;
using TaskManager.Common;
using TaskManager.Common.Date;
using TaskManager.Domain.IssueLifecycles;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Issues.AssigneeInvitations;
using TaskManager.Domain.Issues.Providers;
using TaskManager.Domain.IssueHelpRequests;
using TaskManager.Domain.IssueNotifications;
using TaskManager.Domain.Projects.Events;

namespace TaskManager.Application.Projects;

public class PropagateProjectIssueLocksService : IPropagateProjectIssueLocks
{
    private readonly IIssuesRepository _issues;
    private readonly IIssueLifecyclesRepository _issuesLifecycles;
    private readonly IProvideIssueLifecycle _issueLifecycleProvider;
    private readonly IIssueAssigneeInvitationRepository _assigneeInvitations;
    private readonly IIssueNotificationsRepository _issuesNotifications;
    private readonly IGenerateIssueHelpRequestId _helpRequestsIds;
    private readonly IIssueHelpRequestsRepository _helpRequests;
    private readonly IHandleUserLocalTime _userTimeService;
    private readonly IssueListsAssignationService _issueListsAssignationService;
    
    public PropagateProjectIssueLocksService(
        IIssuesRepository issues,
        IIssueLifecyclesRepository issuesLifecycles,
        IProvideIssueLifecycle issueLifecycleProvider,
        IIssueAssigneeInvitationRepository assigneeInvitations,
        IIssueNotificationsRepository issuesNotifications,
        IGenerateIssueHelpRequestId helpRequestsIds,
        IIssueHelpRequestsRepository helpRequests,
        IHandleUserLocalTime userTimeService,
        IssueListsAssignationService issueListsAssignationService)
    {
        _issues = issues;
        _issuesLifecycles = issuesLifecycles;
        _issueLifecycleProvider = issueLifecycleProvider;
        _assigneeInvitations = assigneeInvitations;
        _issuesNotifications = issuesNotifications;
        _helpRequestsIds = helpRequestsIds;
        _helpRequests = helpRequests;
        _userTimeService = userTimeService;
        _issueListsAssignationService = issueListsAssignationService;
    }

    /// <summary>
    /// Only ProjectIssueLockedV1 and ProjectIssueUnlockedV1 are acted on; other project events in
    /// the sequence are ignored, and the rest are handled oldest first so a lock followed by an
    /// unlock ends unlocked.
    /// </summary>
    public void Execute(IEnumerable<TaskManager.EventSourcing.IEvent> projectChangingEvents, TaskManager.EventSourcing.Commands.ICommand command)
    {
        foreach (var e in projectChangingEvents.Where(x => x is ProjectIssueLockedV1 or ProjectIssueUnlockedV1).Cast<TaskManager.EventSourcing.Events.IDomainEvent>().OrderBy(x => x.OccuredAt))
        {
            if (e is ProjectIssueLockedV1 issueLocked)
            {
                PropagateIssueLock(issueLocked, command);
                continue;
            }

            if (e is ProjectIssueUnlockedV1 issueUnlocked)
            {
                PropagateIssueUnlock(issueUnlocked, command);
                continue;
            }
        }
    }

    /// <summary>
    /// A lock event whose issue no longer loads is skipped without error, and nothing else is
    /// touched for it.
    /// </summary>
    private void PropagateIssueLock(ProjectIssueLockedV1 issueLocked, TaskManager.EventSourcing.Commands.ICommand command)
    {
        var issue = _issues.GetById(issueLocked.IssueId);
        if (issue == null)
        {
            return;
        }
        
        issue.Lock(issueLocked.LockedBy, issueLocked.Lock);
        _issues.Save(issue, command);

        if (issue.PendingAssigneeInvitationId.HasValue)
        {
            var pendingAssigneeInvitation = _assigneeInvitations.GetById(issue.PendingAssigneeInvitationId.Value);
            // The invitation is locked with the event's own time rather than the current time.
            pendingAssigneeInvitation.Lock(issueLocked.OccuredAt);
            _assigneeInvitations.Save(pendingAssigneeInvitation, command);
        }
        
        // Lifecycle and notification are looked up for the locking user only, so other users'
        // records are left unchanged.
        var issueLifecycle = _issuesLifecycles.GetForIssue(issueLocked.LockedBy, issue.Id);
        if (issueLifecycle != null)
        {
            issueLifecycle.Lock(_userTimeService, issueLocked.LockedBy, issueLocked.OccuredAt, issueLocked.Lock);
            _issuesLifecycles.Save(issueLifecycle, command);
        }

        var issueNotification = _issuesNotifications.GetForIssue(issueLocked.LockedBy, issue.Id);
        if (issueNotification != null)
        {
            issueNotification.Lock(issueLocked.LockedBy, issueLocked.Lock);
            _issuesNotifications.Save(issueNotification, command);
        }
        
        _issueListsAssignationService.IssueLocked(
            issueLocked.LockedBy,
            issue,
            issueLifecycle?.Stage ?? IssueLifecycleStage.Distant,
            issueLocked.OccuredAt,
            command
        );
    }
    
    private void PropagateIssueUnlock(ProjectIssueUnlockedV1 issueUnlocked, TaskManager.EventSourcing.Commands.ICommand command)
    {
        var issue = _issues.GetById(issueUnlocked.IssueId);
        if (issue == null)
        {
            return;
        }

        issue.Unlock(issueUnlocked.UnlockedBy, issueUnlocked.Lock);
        _issues.Save(issue, command);
        
        if (issue.PendingAssigneeInvitationId.HasValue)
        {
            var pendingAssigneeInvitation = _assigneeInvitations.GetById(issue.PendingAssigneeInvitationId.Value);
            pendingAssigneeInvitation.Unlock(issueUnlocked.OccuredAt);
            _assigneeInvitations.Save(pendingAssigneeInvitation, command);
        }
        
        // The lifecycle is saved when an existing one was unlocked or when its stage changed; a
        // newly provided lifecycle whose stage stays put is never saved.
        var issueLifecycleSaveRequired = false;
        var issueLifecycleStageChangeRequired = false;
        
        var issueLifecycle = _issuesLifecycles.GetForIssue(issueUnlocked.UnlockedBy, issue.Id);
        if (issueLifecycle != null)
        {
            issueLifecycle.Unlock(issueUnlocked.UnlockedBy, issueUnlocked.Lock);
            issueLifecycleSaveRequired = true;
        }
        else
        {
            // No stored lifecycle exists for this user, so one is built from the issue through
            // IProvideIssueLifecycle; it is saved only if the stage logic below changes it.
            issueLifecycle = _issueLifecycleProvider.ProvideFor(issueUnlocked.UnlockedBy, issue.Id, issue);
        }

        // The help-request aggregate id is derived from the issue id, so each issue has at most
        // one such aggregate to check.
        var issueHelpRequests = _helpRequests.GetById(_helpRequestsIds.GenerateForIssue(issue.Id));
        // A pending help request moves the lifecycle straight to Soon; if it is already Soon, the
        // ordinary next-stage step runs instead.
        if (issueHelpRequests != null && issueHelpRequests.HelpRequested && issueLifecycle!.Stage != IssueLifecycleStage.Soon)
        {
            issueLifecycle!.MoveToSoon(_userTimeService, issueUnlocked.UnlockedBy, issue.Id, issue, ApplicationTime.UtcNow);

            issueLifecycleStageChangeRequired = true;
        }
        else
        {
            // Stage moves use ApplicationTime.UtcNow rather than the unlock event's OccuredAt, so
            // replaying an older event still measures stages against the current time.
            if (issueLifecycle!.MoveToNextStage(_userTimeService, issueUnlocked.UnlockedBy, issue, ApplicationTime.UtcNow).StageChanged)
            {
                issueLifecycleStageChangeRequired = true;
            }
        }

        // For example, a provided lifecycle with no help request and StageChanged false skips the
        // save, but its stage is still passed to the list service below.
        if (issueLifecycleSaveRequired || issueLifecycleStageChangeRequired)
        {
            _issuesLifecycles.Save(issueLifecycle!, command);
        }

        var issueNotification = _issuesNotifications.GetForIssue(issueUnlocked.UnlockedBy, issue.Id);
        if (issueNotification != null)
        {
            issueNotification.Unlock(issueUnlocked.UnlockedBy, issueUnlocked.Lock);
            _issuesNotifications.Save(issueNotification, command);
        }
        
        _issueListsAssignationService.IssueUnlocked(
            issueUnlocked.UnlockedBy,
            issue,
            issueLifecycle!.Stage,
            issueUnlocked.OccuredAt,
            command
        );
    }
}
