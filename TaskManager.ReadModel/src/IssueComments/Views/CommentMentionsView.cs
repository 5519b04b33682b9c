/*
 * Read-model row listing the mentions in one issue comment as seen by one owning user, and exposed
 * to user-scoped view handling through its Related members.
 */
using System.Collections.Generic;
using TaskManager.Common.ReadModel;
using TaskManager.ReadModel.IssueComments.Models;

namespace TaskManager.ReadModel.IssueComments.Views;

public class CommentMentionsView : IUserScopedView
{
    public string ViewId { get; set; }
    public string OwnerUserId { get; set; }
    public string IssueId { get; set; }
    public string CommentId { get; set; }
    public List<CommentMention> Mentions { get; set; }
    public long Version { get; set; }

    public string RelatedIssueId => IssueId;
    /// <summary>
    /// These get-only properties have no initializer and no constructor assigns them, so this one
    /// and the Related members below it always stay null.
    /// </summary>
    public string RelatedUserId { get; }
    public string RelatedProjectId { get; }
    public string RelatedWorkgroupId { get; }
    public string RelatedListName { get; }
    public string RelatedInboxItemId { get; }
}
