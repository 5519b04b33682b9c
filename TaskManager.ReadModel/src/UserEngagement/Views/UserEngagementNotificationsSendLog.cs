/*
 * Records one sent engagement notification: its owner, notification date and message id, keyed by
 * a numeric id.
 */
using System;
using TaskManager.Common.ReadModel;

namespace TaskManager.ReadModel.UserEngagement.Views;

public class UserEngagementNotificationsSendLog
{
    public long Id { get; set; }
    public string OwnerUserId { get; set; }
    public DateTime NotificationDate { get; set; }
    public string MessageId { get; set; }
}
