/*
 * Feeds the events carried by the command into the current user's notifications for an issue. It
 * loads the issue and returns when it is missing. It then gathers the context the notifications
 * need: the pending assignee invitation, the workgroup and the user's lifecycle. Notifications
 * come from the provider, so the first update creates them, and they are saved with the command
 * after processing.
 */
using TaskManager.Application.Issues;
using TaskManager.Application.IssueLifecycles;
using TaskManager.Application.Workgroups;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Issues.AssigneeInvitations;
using TaskManager.Domain.Workgroups;
using TaskManager.Domain.IssueLifecycles;
using TaskManager.Domain.IssueNotifications;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.IssueNotifications;

public class UpdateIssueNotificationsHandler : IHandleCommand<UpdateIssueNotifications>
{
    private readonly UserProfile _userScope;
    private readonly IIssuesRepository _issues;
    private readonly IIssueAssigneeInvitationRepository _issueAssigneeInvitations;
    private readonly IIssueLifecyclesRepository _issueLifecycles;
    private readonly IProvideIssueNotifications _issueNotificationsProvider;
    private readonly IIssueNotificationsRepository _issueNotifications;
    private readonly IWorkgroupsRepository _workgroups;

    public UpdateIssueNotificationsHandler(
        UserProfile userScope,
        IIssuesRepository issues,
        IIssueAssigneeInvitationRepository issueAssigneeInvitations,
        IIssueLifecyclesRepository issueLifecycles,
        IProvideIssueNotifications issueNotificationsProvider,
        IIssueNotificationsRepository issueNotifications,
        IWorkgroupsRepository workgroups)
    {
        _userScope = userScope;
        _issues = issues;
        _issueAssigneeInvitations = issueAssigneeInvitations;
        _issueLifecycles = issueLifecycles;
        _issueNotificationsProvider = issueNotificationsProvider;
        _issueNotifications = issueNotifications;
        _workgroups = workgroups;
    }

    public void Handle(UpdateIssueNotifications command)
    {
        var issue = _issues.GetById(command.IssueId);

        if (issue is null)
            return;

        // Stays null when the issue has no pending invitation, or when the loaded invitation is
        // not an IssueAssigneeInvitation, because of the as cast.
        IssueAssigneeInvitation assigneeInvitation = null;

        if (issue.PendingAssigneeInvitationId.HasValue)
            assigneeInvitation = _issueAssigneeInvitations.GetById(issue.PendingAssigneeInvitationId) as IssueAssigneeInvitation;

        // Issues outside a workgroup pass a null workgroup to the processing step.
        Workgroup workgroup = null;

        if (issue.WorkgroupId.HasValue)
            workgroup = _workgroups.GetById(issue.WorkgroupId.Value);

        // Unlike notifications, the lifecycle is read straight from the repository rather than
        // from a provider, so no new lifecycle is created here.
        var lifecycle = _issueLifecycles.GetForIssue(_userScope.UserId, issue.Id);
        var notifications = _issueNotificationsProvider.ProvideFor(_userScope.UserId, issue.Id, issue);

        // Processing receives the raw events together with all the gathered context in one call,
        // before the single save.
        notifications.ProcessEvents(command.Events, issue, assigneeInvitation, lifecycle, workgroup);

        _issueNotifications.Save(notifications, command);
    }
}
