/*
 * Sets up the initial notification types for an issue in the current user's scope. It loads the
 * issue and returns quietly when it is missing. It then gets existing or newly created
 * notifications from the provider and saves them with the command only if they were not
 * initialized before.
 */
using TaskManager.Application.Issues;
using TaskManager.Application.IssuesManagementModes;
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.IssueNotifications;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.IssueNotifications;

public class InitializeIssueNotificationsHandler : IHandleCommand<InitializeIssueNotifications>
{
    private readonly UserProfile _userScope;
    private readonly IIssuesRepository _issues;
    private readonly IIssueNotificationsRepository _issueNotifications;
    private readonly IProvideIssueNotifications _issueNotificationsProvider;

    public InitializeIssueNotificationsHandler(
        UserProfile userScope,
        IIssuesRepository issues,
        IIssuesManagementModesRepository issuesManagementModes,
        IIssueNotificationsRepository issueNotifications,
        IProvideIssueNotifications issueNotificationsProvider)
    {
        _userScope = userScope;
        _issues = issues;
        _issueNotifications = issueNotifications;
        _issueNotificationsProvider = issueNotificationsProvider;
    }

    public void Handle(InitializeIssueNotifications command)
    {
        var issue = _issues.GetById(command.IssueId);

        if (issue is null)
            return;

        var notifications = _issueNotificationsProvider.ProvideFor(_userScope.UserId, issue.Id, issue);

        // Notifications that are already initialized are left untouched, so repeating the command
        // does not overwrite the types set earlier.
        if (notifications.IsInitialized)
            return;

        // The command's active notification types become the starting set before saving.
        notifications.SetInitialNotifications(command.ActiveNotificationsTypes);

        _issueNotifications.Save(notifications, command);
    }
}
