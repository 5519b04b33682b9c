using System.ComponentModel.DataAnnotations.Schema;
using TaskManager.Common.ReadModel;
using TaskManager.ReadModel.Collaborators;

namespace TaskManager.ReadModel.Workgroups.Views;

/// <summary>
/// One row per workgroup. ActiveSectionId and CompletedSectionId name the two special sections that
/// are left out of the custom order.
/// </summary>
public class WorkgroupView : IUserScopedView, IEventsBasedView
{
    public string? WorkgroupId { get; set; }

    public string? ViewId => WorkgroupId;

    public long Version { get; set; }

    public string? OwnerUserId { get; set; }

    public string? Name { get; set; }

    /// <summary>
    /// The initializer still leaves the value null, because null! only silences the warning.
    /// </summary>
    public string? ActiveSectionId { get; set; } = null!;

    public string? CompletedSectionId { get; set; } = null!;

    public string? AvatarColor { get; set; }

    public string? AvatarPath { get; set; }

    /// <summary>
    /// The members as collaborators, and the sections; both are mapped by the read context only and
    /// are null outside its queries. Without setters they stay out of the views' snapshot types.
    /// </summary>
    [NotMapped]
    public ICollection<CollaboratorDto>? Collaborators { get; }

    [NotMapped]
    public ICollection<WorkgroupSectionsView>? Sections { get; }

    public string? RelatedIssueId { get; }

    public string? RelatedUserId { get; }

    public string? RelatedProjectId { get; }

    public string? RelatedWorkgroupId => WorkgroupId;

    public string? RelatedListName { get; }

    public string? RelatedInboxItemId { get; }
}
