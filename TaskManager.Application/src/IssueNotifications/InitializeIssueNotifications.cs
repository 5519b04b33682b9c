/*
 * Command that carries an issue id and the notification types to treat as active for that issue.
 */
using System.Collections.Generic;
using TaskManager.Common;
using TaskManager.Domain.IssueNotifications;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.IssueNotifications;

public class InitializeIssueNotifications : Command
{
    public Id<Domain.Issues.Issue> IssueId { get; set; }
    public IReadOnlyList<IssueNotificationType> ActiveNotificationsTypes { get; set; }
}
