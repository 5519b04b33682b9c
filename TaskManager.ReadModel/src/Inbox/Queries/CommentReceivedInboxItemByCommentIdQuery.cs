namespace TaskManager.ReadModel.Inbox.Queries;

/// <summary>
/// The notification of a received comment, found by the inbox item key "icr:{commentId}" that the
/// inbox projection gives it; null when there is none.
/// </summary>
public class CommentReceivedInboxItemByCommentIdQuery : IssueInboxItemQuery
{
    public CommentReceivedInboxItemByCommentIdQuery(string issueId, string commentId)
        : base(issueId, $"icr:{commentId}")
    {
    }
}
