/*
 * All mentions of one comment, keyed by issue and comment id, as projected by the mentions
 * queryable.
 */
using TaskManager.ReadModel.IssueComments.Models;

namespace TaskManager.ReadModel.IssueComments.Queryable.Data;

public class IssueCommentMentions
{
    public string IssueId { get; set; }
    public string CommentId { get; set; }
    public List<CommentMention> Mentions { get; set; }
}
