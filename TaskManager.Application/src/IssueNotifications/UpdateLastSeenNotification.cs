/*
 * Command recording which notification of an issue the user saw last and the time it was seen.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.IssueNotifications;
using TaskManager.EventSourcing.Commands;
using System;

namespace TaskManager.Application.IssueNotifications;

public class UpdateLastSeenNotification : Command
{
    public Id<IssueNotification> LastSeenNotificationId { get; set; }
    public Id<Issue> IssueId { get; set; }
    public DateTime SeenAt { get; set; }
}
