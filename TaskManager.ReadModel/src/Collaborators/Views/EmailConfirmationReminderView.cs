/*
 * Carries only an owner id, which is also its ViewId. Every Related id has no setter and stays
 * null.
 */
using TaskManager.Common.ReadModel;

namespace TaskManager.ReadModel.Collaborators.Views;

public class EmailConfirmationReminderView : IUserScopedView
{
    public string OwnerUserId { get; set; }

    public string ViewId => OwnerUserId;

    public long Version { get; set; }
    public string RelatedIssueId { get; }
    public string RelatedUserId { get; }
    public string RelatedProjectId { get; }
    public string RelatedWorkgroupId { get; }
    public string RelatedListName { get; }
    public string RelatedInboxItemId { get; }
}
