/*
 * Read-model row for a notification about a collaborator, scoped to an owning user and versioned
 * for event-based updates.
 */
namespace TaskManager.ReadModel.Issues.Views;

using TaskManager.Common.ReadModel;

public class CollaboratorConvertedNotificationView : IUserScopedView, IEventsBasedView
{
    public CollaboratorConvertedNotificationView () { }

    public string Id { get; set; }
    public string OwnerUserId { get; set; } // conforming to UserScopedView interface
    public string CollaboratorId { get; set; }
    public string CollaboratorDisplayName { get; set; }
    public DateTime? SeenAt { get; set; }
    public DateTime? DismissedAt { get; set; }
    public bool CollaboratorIsRemoved { get; set; }
    public long Version { get; set; }

    /// <summary>
    /// These getter-only auto-properties have no setter and the empty constructor never assigns
    /// them, so all six are always null for this view.
    /// </summary>
    public string RelatedIssueId { get; }
    public string RelatedUserId { get; }
    public string RelatedProjectId { get; }
    public string RelatedWorkgroupId { get; }
    public string RelatedListName { get; }
    public string RelatedInboxItemId { get; }

    /// <summary>
    /// The view identity is simply Id, so two notifications with the same Id share one identity.
    /// </summary>
    public string ViewId => Id;
}
