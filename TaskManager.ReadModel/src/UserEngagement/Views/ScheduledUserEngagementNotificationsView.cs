/*
 * Stores one scheduled engagement notification for a user and channel, with its message details
 * and optional dismissal and removal times.
 */
using System;
using TaskManager.Common.ReadModel;

namespace TaskManager.ReadModel.UserEngagement.Views;

public class ScheduledUserEngagementNotificationsView : IUserScopedView
{
    /// <summary>
    /// Only the date part of NotificationDate is used, so notifications for one user on the same
    /// day and channel share an id, whatever their time.
    /// </summary>
    public string ViewId => string.Join(";", [OwnerUserId, NotificationDate.Date, Channel]);

    public long Version { get; set; }
    public string OwnerUserId { get; set; }

    public DateTime NotificationDate { get; set; }
    public string? MessageReference { get; set; }
    public string? MessageVariant { get; set; }
    public string Category { get; set; }
    public string Channel { get; set; }
    public DateTime? DismissedAt { get; set; }
    public DateTime? RemovedAt { get; set; }
    public string RelatedIssueId { get; }
    public string RelatedUserId { get; }
    public string RelatedProjectId { get; }
    public string RelatedWorkgroupId { get; }
    public string RelatedListName { get; }
    public string RelatedInboxItemId { get; }
}
