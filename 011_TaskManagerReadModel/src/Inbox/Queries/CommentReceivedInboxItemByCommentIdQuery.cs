using Microsoft.EntityFrameworkCore;
using TaskManager.Common.ReadModel;
using TaskManager.ReadModel.Inbox.Contract;

namespace TaskManager.ReadModel.Inbox.Queries;

/// <summary>
/// The notification of a received comment, found by the inbox item key "icr:{commentId}" that the
/// inbox projection gives it; null when there is none.
/// </summary>
public class CommentReceivedInboxItemByCommentIdQuery : IAsyncQuery<IssueNotification?>
{
    private readonly string _issueId;
    private readonly string _inboxItemId;

    public CommentReceivedInboxItemByCommentIdQuery(string issueId, string commentId)
    {
        _issueId = issueId;
        _inboxItemId = $"icr:{commentId}";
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
