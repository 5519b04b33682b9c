/*
 * Read-model row tracking one activation of a cycle occurrence on an issue, with its owner, times,
 * notification flag and version.
 */
using TaskManager.Common.ReadModel;

namespace TaskManager.ReadModel.CycleActivations;

public class CycleActivationsView : IUserScopedView
{
    public string ViewId { get; set; }
    public string OwnerUserId { get; set; }
    public string IssueId { get; set; }
    public DateTime ActivatedAt { get; set; }
    public string CycleOccurrenceId { get; set; }
    public DateTime? ResolvedAt { get; set; }
    public bool NotificationSent { get; set; }
    /// <summary>
    /// The related issue is always this view's own IssueId.
    /// </summary>
    public string RelatedIssueId => IssueId;
    /// <summary>
    /// These get-only properties have no setter or initializer, so they are always null.
    /// </summary>
    public string RelatedUserId { get; }
    public string RelatedProjectId { get; }
    public string RelatedWorkgroupId { get; }
    public string RelatedListName { get; }
    public string RelatedInboxItemId { get; }
    public long Version { get; set; }
}
