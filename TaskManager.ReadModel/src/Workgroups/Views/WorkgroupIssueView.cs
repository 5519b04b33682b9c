/*
 * A per-user view row that ties an issue to a workgroup. The Related members pass on the issue and
 * workgroup ids, and the other Related getters have no setter, so they stay null.
 */
using TaskManager.Common.ReadModel;

namespace TaskManager.ReadModel.Workgroups.Views;

public class WorkgroupIssueView : IUserScopedView, IEventsBasedView
{
    public string? WorkgroupId { get; set; }

    public string? IssueId { get; set; }

    public string? ViewId { get; set; }

    public long Version { get; set; }

    public string? OwnerUserId { get; set; }

    public string? RelatedIssueId => IssueId;

    public string? RelatedUserId { get; }

    public string? RelatedProjectId { get; }

    public string? RelatedWorkgroupId => WorkgroupId;

    public string? RelatedListName { get; }

    public string? RelatedInboxItemId { get; }
}
