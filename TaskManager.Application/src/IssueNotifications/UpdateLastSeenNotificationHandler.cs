/*
 * Records the last seen notification on the current user's notifications for the issue and saves
 * them with the command.
 */
using TaskManager.Application;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.IssueNotifications;

public class UpdateLastSeenNotificationHandler : IHandleCommand<UpdateLastSeenNotification>
{
    private readonly IIssueNotificationsRepository _issuesNotifications;
    private readonly UserProfile _user;

    public UpdateLastSeenNotificationHandler(
        IIssueNotificationsRepository issuesNotifications,
        UserProfile user)
    {
        _issuesNotifications = issuesNotifications;
        _user = user;
    }

    public void Handle(UpdateLastSeenNotification command)
    {
        var issuesNotifications = _issuesNotifications.GetForIssue(_user.UserId, command.IssueId);
        // The aggregate is read from the repository, not from the provider, so this step relies on
        // notifications already stored for this user and issue.
        issuesNotifications.UpdateLastSeenNotification(command.LastSeenNotificationId);
        _issuesNotifications.Save(issuesNotifications, command);
    }
}
