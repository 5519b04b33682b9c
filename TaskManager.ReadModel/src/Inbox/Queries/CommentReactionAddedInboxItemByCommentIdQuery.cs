namespace TaskManager.ReadModel.Inbox.Queries;

/// <summary>
/// The notification of one user's reaction to a comment, found by the inbox item key
/// "icrr:{commentId}:{userId}:{reactionType}" that the inbox projection gives it; null when there
/// is none.
/// </summary>
public class CommentReactionAddedInboxItemByCommentIdQuery : IssueInboxItemQuery
{
    public CommentReactionAddedInboxItemByCommentIdQuery(string issueId, string commentId, string reactionType, string reactionUserId)
        : base(issueId, $"icrr:{commentId}:{reactionUserId}:{reactionType}")
    {
    }
}
