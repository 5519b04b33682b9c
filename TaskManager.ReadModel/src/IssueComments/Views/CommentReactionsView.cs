/*
 * Read-model row recording one user's reaction on an issue comment, scoped to an owning user; of
 * the Related members, only RelatedIssueId carries a value, which it copies from IssueId.
 */
using TaskManager.Common.ReadModel;
using TaskManager.ReadModel.IssueComments.Models;

namespace TaskManager.ReadModel.IssueComments.Views;

public class CommentReactionsView : IUserScopedView
{
    public string ViewId { get; set; }
    public string ReactionType { get; set; }
    public string UserId { get; set; }
    public string OwnerUserId { get; set; }
    public string IssueId { get; set; }
    public string CommentId { get; set; }

    public long Version { get; set; }

    public string RelatedIssueId => IssueId;
    /// <summary>
    /// Nothing assigns these get-only properties, so they always read as null.
    /// </summary>
    public string RelatedUserId { get; }
    public string RelatedProjectId { get; }
    public string RelatedWorkgroupId { get; }
    public string RelatedListName { get; }
    public string RelatedInboxItemId { get; }
}
