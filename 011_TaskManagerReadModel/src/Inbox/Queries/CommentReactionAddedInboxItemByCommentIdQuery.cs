using Microsoft.EntityFrameworkCore;
using TaskManager.Common.ReadModel;
using TaskManager.ReadModel.Inbox.Contract;

namespace TaskManager.ReadModel.Inbox.Queries;

/// <summary>
/// The notification of one user's reaction to a comment, found by the inbox item key
/// "icrr:{commentId}:{userId}:{reactionType}" that the inbox projection gives it; null when there
/// is none.
/// </summary>
public class CommentReactionAddedInboxItemByCommentIdQuery : IAsyncQuery<IssueNotification?>
{
    private readonly string _issueId;
    private readonly string _inboxItemId;

    public CommentReactionAddedInboxItemByCommentIdQuery(string issueId, string commentId, string reactionType, string reactionUserId)
    {
        _issueId = issueId;
        _inboxItemId = $"icrr:{commentId}:{reactionUserId}:{reactionType}";
    }

    public async Task<IssueNotification?> ExecuteAsync(IMaterializedViewsReadContext readContext)
    {
        return await readContext.View<InboxItemVNextView>()
            .Where(x => x.IssueId == _issueId && x.InboxItemId == _inboxItemId)
            .OrderByDescending(x => x.CreatedAt)
            .Select(x => new IssueNotification { Id = x.ViewId, IssueId = x.IssueId })
            .FirstOrDefaultAsync();
    }
}
