/*
 * Maps an alias to a user id. RelatedUserId mirrors UserId, the other Related properties stay
 * null, and the id is set directly.
 */
using TaskManager.Common.ReadModel;

namespace TaskManager.ReadModel.Users.Views;

public class UsersAliasesView : IUserScopedView
{
    public string Alias { get; set; }

    public string UserId { get; set; }

    public string ViewId { get; set; }
    public long Version { get; set; }
    public string OwnerUserId { get; set; }

    public string RelatedIssueId { get; }
    public string RelatedUserId => UserId;
    public string RelatedProjectId { get; }
    public string RelatedWorkgroupId { get; }
    public string RelatedListName { get; }
    public string RelatedInboxItemId { get; }
}
