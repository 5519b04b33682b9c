/*
 * A per-user view row that records when a workgroup was last used.
 */
using TaskManager.Common.ReadModel;

namespace TaskManager.ReadModel.Workgroups.Views;

public class WorkgroupPopularityRankView : IUserScopedView, IEventsBasedView
{
    public WorkgroupPopularityRankView()
    {
    }

    public string? OwnerUserId { get; set; }

    public string? WorkgroupId { get; set; }
    /// <summary>
    /// The view id is the workgroup id itself, so any two rows for the same workgroup carry the
    /// same ViewId.
    /// </summary>
    public string? ViewId => WorkgroupId;

    public DateTime? LastUsageDate { get; set; }

    public long Version { get; set; }

    public string? RelatedIssueId { get; }

    public string? RelatedUserId { get; }

    public string? RelatedProjectId { get; }

    public string? RelatedWorkgroupId => WorkgroupId;

    public string? RelatedListName { get; }

    public string? RelatedInboxItemId { get; }
}
