/*
 * Stores a user's reminder for an issue: when it falls due, when it was set, the activation,
 * deactivation, seen and removal times that track its state, and a version counter.
 */
using TaskManager.Common.ReadModel;

namespace TaskManager.ReadModel.Issues.Views;

public class IssueReminderNotificationView : IUserScopedView
{
    #region Properties and fields

    public string Id { get; set; }
    public string OwnerUserId { get; set; }
    public string IssueId { get; set; }
    /// <summary>
    /// This is not nullable, so an unset reminder date reads as DateTime.MinValue.
    /// </summary>
    public DateTime ReminderDate { get; set; }
    public DateTime? ActivatedAt { get; set; }
    public DateTime? DeactivatedAt { get; set; }
    public DateTime ReminderSetAt { get; set; }
    public string ViewId => Id;
    public long Version { get; set; }
    public string RelatedIssueId { get => IssueId;}
    /// <summary>
    /// Nothing in this class assigns these getter-only properties, so they stay null.
    /// </summary>
    public string RelatedUserId { get; }
    public string RelatedProjectId { get; }
    public string RelatedWorkgroupId { get; }
    public string RelatedListName { get; }
    public string RelatedInboxItemId { get; }
    public DateTime? SeenAt { get; set; }
    public DateTime? RemovedAt { get; set; }

    #endregion

    #region Constructors

    public IssueReminderNotificationView() { }

    #endregion
}
