/*
 * Dismisses every notification the current user has for the issue and saves the result with the
 * command.
 */
using TaskManager.Application;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.IssueNotifications;

public class RemoveIssueNotificationsHandler : IHandleCommand<RemoveIssueNotifications>
{
    private readonly UserProfile _userScope;
    private readonly IIssueNotificationsRepository _issueNotifications;

    public RemoveIssueNotificationsHandler(
        UserProfile userScope,
        IIssueNotificationsRepository issueNotifications)
    {
        _userScope = userScope;
        _issueNotifications = issueNotifications;
    }

    public void Handle(RemoveIssueNotifications command)
    {
        var notifications = _issueNotifications.GetForIssue(_userScope.UserId, command.IssueId);

        // When the user has no stored notifications for the issue there is nothing to dismiss, so
        // no aggregate is created or saved.
        if (notifications is null)
            return;

        notifications.DismissAllNotifications();

        _issueNotifications.Save(notifications, command);
    }
}
