/*
 * Body for marking notifications seen; both fields are optional, and the controller falls back to
 * a lookup and to the current time.
 */
using System;
using TaskManager.Common;
using TaskManager.Domain.IssueNotifications;

namespace TaskManager.Client.Api.IssuesNotifications.Models
{
    public class MarkIssueNotificationSeenModel
    {
        public Id<IssueNotification>? NotificationId { get; set; }
        
        public DateTime? LastSeenAt { get; set; }
    }
}
