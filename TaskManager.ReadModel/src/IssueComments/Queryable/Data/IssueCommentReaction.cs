/*
 * One user's reaction of a given type on one comment; being a struct, it is copied on every
 * assignment.
 */
namespace TaskManager.ReadModel.IssueComments.Queryable.Data;

internal struct IssueCommentReaction
{
    public string IssueId { get; set; }
    public string CommentId { get; set; }
    public string ReactionType { get; set; }
    public string UserId { get; set; }
}
