/*
 * Holds one engagement prompt notification for a user: the date it applies to and its optional
 * category, message reference and variant.
 */
using System;

namespace TaskManager.ReadModel.UserEngagement;

public class ActiveEngagementPromptNotification
{
    public string UserId { set; get; }
    public DateTime NotificationDate { set; get; }
    public string? Category { set; get; }
    public string? MessageReference { set; get; }
    public string? MessageVariant { set; get; }
}
