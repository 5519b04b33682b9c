/*
 * A per-user view row describing one section of a workgroup. RelatedListName exposes the section's
 * issues list name.
 */
using TaskManager.Common.ReadModel;

namespace TaskManager.ReadModel.Workgroups.Views;

public class WorkgroupSectionsView : IUserScopedView, IEventsBasedView
{
    public string? WorkgroupId { get; set; }

    public string? SectionId { get; set; }

    public string? ViewId { get; set; }

    public string? IssuesListName { get; set; }

    public DateTime CreatedAt { get; set; }

    public string? Name { get; set; }

    /// <summary>
    /// WorkgroupsListQuery puts only sections with Order above zero into SectionsOrder, sorted
    /// ascending with the section id as tie-breaker.
    /// </summary>
    public int Order { get; set; }

    /// <summary>
    /// Mapped inverted into Section.Readonly, so an editable section is reported as not read-only.
    /// </summary>
    public bool IsEditable { get; set; }

    public long Version { get; set; }

    public string? RelatedIssueId { get; }

    public string? RelatedUserId { get; }

    public string? RelatedProjectId { get; }

    public string? RelatedWorkgroupId => WorkgroupId;

    public string? RelatedListName => IssuesListName;

    public string? RelatedInboxItemId { get; }

    public string? OwnerUserId { get; set; }
}
