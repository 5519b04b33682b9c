/*
 * Holds, for an owner, the last usage date of another user, keyed by that user's id. GetRequesters
 * reads the newest rows of this view.
 */
using TaskManager.Common.ReadModel;

namespace TaskManager.ReadModel.Collaborators.Views;

public class RequesterPopularityRankView : IUserScopedView
{
    public RequesterPopularityRankView()
    {
    }

    public string OwnerUserId { get; set; }
    public string UserId { get; set; }
    public DateTime? LastUsageDate { get; set; }

    public long Version { get; set; }
    public string RelatedIssueId { get; }
    public string RelatedUserId => UserId;
    public string RelatedProjectId { get; }
    public string RelatedWorkgroupId { get; }
    public string RelatedListName { get; }
    public string RelatedInboxItemId { get; }
    /// <summary>
    /// ViewId and RelatedUserId both return UserId.
    /// </summary>
    public string ViewId => UserId;
}
