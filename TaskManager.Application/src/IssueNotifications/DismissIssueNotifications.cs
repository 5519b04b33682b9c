/*
 * Batch dismissal command that lists the notification ids to dismiss for one user on one issue,
 * handled by DismissIssueNotificationHandler.
 */
using System.Collections.Generic;
using TaskManager.Common;
using TaskManager.Domain.IssueNotifications;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.IssueNotifications;

public class DismissIssueNotifications : Command
{
    public IReadOnlyCollection<Id<IssueNotification>> NotificationsIds { get; set; }
    public Id<Domain.Issues.Issue> IssueId { get; set; }
    public Id<Domain.Users.User> UserId { get; set; }
}
