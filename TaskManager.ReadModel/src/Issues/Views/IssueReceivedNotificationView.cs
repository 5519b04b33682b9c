/*
 * Holds one user's read-model record of a received issue notification: the issue's title and
 * reporter, an optional assignee invitation, dismissal and activation times, and a version
 * counter. It has no behaviour of its own.
 */
using TaskManager.Common.ReadModel;

namespace TaskManager.ReadModel.Issues.Views;

public class IssueReceivedNotificationView : IUserScopedView
{
    #region Properties and fields

    public IssueReceivedNotificationView() { }

    public string OwnerUserId { get; set; }
    public string Id { get; set; }
    /// <summary>
    /// The view key is always the same value as Id.
    /// </summary>
    public string ViewId => Id;

    public string IssueId { get; set; }
    public string RelatedIssueId => IssueId;
    
    public string? AssigneeInvitationId { get; set; }
    public string? IssueTitle { get; set; }
    public string? IssueReporterUserId { get; set; }
    public DateTime? DismissedAt { get; set; }
    public bool IsActive { get; set; }
    public string? ActivationId { get; set; }
    public DateTime? ActivatedAt { get; set; }
    public long Version { get; set; }

    /// <summary>
    /// Nothing assigns these getter-only properties, so they stay null.
    /// </summary>
    public string RelatedUserId { get; }
    public string RelatedProjectId { get; }
    public string RelatedWorkgroupId { get; }
    public string RelatedListName { get; }
    public string? RelatedInboxItemId { get; }

    #endregion
}
