/*
 * Links an alias used by an owner to a collaborator user id. The alias itself is the ViewId, and
 * the collaborator id is RelatedUserId.
 */
using TaskManager.Common.ReadModel;

namespace TaskManager.ReadModel.Collaborators.Views;

public class UsedAliasView : IUserScopedView
{
    public string Alias { get; set; }

    public string ViewId => Alias;

    public long Version { get; set; }
    public string OwnerUserId { get; set; }
    public string CollaboratorUserId { get; set; }
    public string RelatedIssueId { get; }
    public string RelatedUserId => CollaboratorUserId;
    public string RelatedProjectId { get; }
    public string RelatedWorkgroupId { get; }
    public string RelatedListName { get; }
    public string RelatedInboxItemId { get; }
}
