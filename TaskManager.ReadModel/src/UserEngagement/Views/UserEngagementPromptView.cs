/*
 * Holds one user's engagement prompt state: last activity, next prompt date, last recalculation
 * time, an on/off flag and the snooze end.
 */
using System;
using TaskManager.Common.ReadModel;

namespace TaskManager.ReadModel.UserEngagement.Views;

public class UserEngagementPromptView : IUserScopedView
{
    /// <summary>
    /// Keyed by owner alone, so each user has a single prompt row.
    /// </summary>
    public string ViewId => OwnerUserId;
    public long Version { get; set; }
    public string OwnerUserId { get; set; }
    public DateTime LastActivityDate { get; set; }
    public DateTime? PromptDate { get; set; }
    public DateTime? PromptRecalculatedAt { get; set; }
    public bool IsEnabled { get; set; }
    public DateTime? SnoozeUntil { get; set; }
    public string RelatedIssueId { get; }
    public string RelatedUserId { get; }
    public string RelatedProjectId { get; }
    public string RelatedWorkgroupId { get; }
    public string RelatedListName { get; }
    public string RelatedInboxItemId { get; }
}
