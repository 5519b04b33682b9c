/*
 * Holds, for an owner, the last usage date of another user, keyed by that user's id. That id also
 * serves as ViewId and RelatedUserId.
 */
using TaskManager.Common.ReadModel;

namespace TaskManager.ReadModel.Collaborators.Views;

public class CollaboratorPopularityRankView : IUserScopedView
{
    public CollaboratorPopularityRankView()
    {
    }

    public string OwnerUserId { get; set; }
    public string UserId { get; set; }
    public DateTime? LastUsageDate { get; set; }

    public long Version { get; set; }
    /// <summary>
    /// The other Related ids have getters only and nothing sets them, so they stay null.
    /// </summary>
    public string RelatedIssueId { get; }
    public string RelatedUserId => UserId;
    public string RelatedProjectId { get; }
    public string RelatedWorkgroupId { get; }
    public string RelatedListName { get; }
    public string RelatedInboxItemId { get; }
    public string ViewId => UserId;
}
