/*
 * Applies a project issue lock to an issue and to the aggregates tied to it: the issue itself, its
 * pending assignee invitation, its lifecycle and its notifications, each saved under the same
 * command, plus the issue list assignation. The issue is required, and the handler stops silently
 * when it is missing. The lifecycle and the notifications are looked up for the editor and skipped
 * when absent. An unlock command of the same shape is declared as well, carrying an unlock time in
 * place of a lock time.
 */
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Issues.AssigneeInvitations;
using TaskManager.Domain.Projects;
using TaskManager.Domain.IssueLifecycles;
using TaskManager.Domain.IssueNotifications;
using TaskManager.Application.Issues;
using TaskManager.Application.IssueLifecycles;
using TaskManager.Application.IssueNotifications;
using TaskManager.Application.IssueListsAssignations;
using TaskManager.Common.Date;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Issues;

[Obsolete("Left for backward compatibility")]
public class PropagateProjectIssueLock : Command, ITransientCommand
{
    public Id<Issue> IssueId { get; set; }
    public ProjectIssueLock Lock { get; set; }
    public Id<Domain.Users.User> EditorId { get; set; }
    public DateTime LockedAt { get; set; }
    public bool RemoveDuringReversal { get; set; } = true;
}

[Obsolete("Left for backward compatibility")]
public class PropagateProjectIssueLockHandler : IHandleCommand<PropagateProjectIssueLock>
{
    private readonly IIssuesRepository _issues;
    private readonly IIssueLifecyclesRepository _issuesLifecycles;
    private readonly IIssueAssigneeInvitationRepository _assigneeInvitations;
    private readonly IIssueNotificationsRepository _issuesNotifications;
    private readonly IHandleUserLocalTime _userTimeService;
    private readonly IssueListsAssignationService _issueListsAssignationService;

    public PropagateProjectIssueLockHandler(
        IIssuesRepository issues,
        IIssueLifecyclesRepository issuesLifecycles,
        IIssueAssigneeInvitationRepository assigneeInvitations,
        IIssueNotificationsRepository issuesNotifications,
        IHandleUserLocalTime userTimeService,
        IssueListsAssignationService issueListsAssignationService)
    {
        _issues = issues;
        _issuesLifecycles = issuesLifecycles;
        _assigneeInvitations = assigneeInvitations;
        _issuesNotifications = issuesNotifications;
        _userTimeService = userTimeService;
        _issueListsAssignationService = issueListsAssignationService;
    }

    public void Handle(PropagateProjectIssueLock command)
    {
        var issue = _issues.GetById(command.IssueId);

        // A missing issue ends handling before anything is locked or saved.
        if (issue == null) return;

        // The issue is locked and saved before the dependent aggregates, which read its
        // PendingAssigneeInvitationId and Id afterwards.
        issue.Lock(command.EditorId, command.Lock);
        _issues.Save(issue, command);

        // The invitation is locked with the lock time only, not with the lock value that was
        // passed to the issue.
        if (issue.PendingAssigneeInvitationId != null)
        {
            var invitation = _assigneeInvitations.GetById(issue.PendingAssigneeInvitationId.Value);
            invitation.Lock(command.LockedAt);
            _assigneeInvitations.Save(invitation, command);
        }

        var lifecycle = _issuesLifecycles.GetForIssue(command.EditorId, issue.Id);

        if (lifecycle != null)
        {
            lifecycle.Lock(_userTimeService, command.EditorId, command.LockedAt, command.Lock);
            _issuesLifecycles.Save(lifecycle, command);
        }
        
        // This runs whether or not a lifecycle exists. Without a lifecycle the issue is reported
        // in the Unsorted stage; with one, the stage is read after Lock has been applied.
        _issueListsAssignationService.IssueLocked(command.EditorId, issue, lifecycle?.Stage ?? IssueLifecycleStage.Unsorted, command.LockedAt, command);

        // Notifications are fetched for the editor, like the lifecycle, and are left alone when
        // none exist.
        var notifications = _issuesNotifications.GetForIssue(command.EditorId, issue.Id);

        if (notifications != null)
        {
            notifications.Lock(command.EditorId, command.Lock);
            _issuesNotifications.Save(notifications, command);
        }
    }
}

[Obsolete("Left for backward compatibility")]
public class PropagateProjectIssueUnlock : Command, ITransientCommand
{
    public Id<Issue> IssueId { get; set; }
    public ProjectIssueLock Lock { get; set; }
    public Id<Domain.Users.User> EditorId { get; set; }
    public DateTime UnlockedAt { get; set; }
    /// <summary>
    /// This defaults to true, as on the lock command.
    /// </summary>
    public bool RemoveDuringReversal { get; set; } = true;
}
