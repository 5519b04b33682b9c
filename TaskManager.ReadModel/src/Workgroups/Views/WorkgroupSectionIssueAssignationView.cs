/*
 * A per-user view row that places an issue in one section of a workgroup and records when it was
 * attached. Unlike the member view, its ViewId is set directly rather than derived.
 */
using TaskManager.Common.ReadModel;

namespace TaskManager.ReadModel.Workgroups.Views;

public class WorkgroupSectionIssueAssignationView : IUserScopedView, IEventsBasedView
{
    public string? WorkgroupId { get; set; }

    public string? IssueId { get; set; }

    public string? SectionId { get; set; }

    /// <summary>
    /// This is not nullable, so a row whose attach time is never set holds DateTime.MinValue.
    /// </summary>
    public DateTime AttachedAt { get; set; }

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
