/*
 * Looks up the newest notification of one issue under one inbox item key, giving its id and issue
 * id, or null when none matches. Derived queries build the key and pass it through the protected
 * constructor.
 */
using Microsoft.EntityFrameworkCore;
using TaskManager.Common.ReadModel;
using TaskManager.ReadModel.Inbox.Contract;

namespace TaskManager.ReadModel.Inbox.Queries;

/// <summary>
/// The newest notification of an issue under one inbox item key; null when there is none.
/// </summary>
public abstract class IssueInboxItemQuery : IAsyncQuery<IssueNotification?>
{
    private readonly string _issueId;
    private readonly string _inboxItemId;

    protected IssueInboxItemQuery(string issueId, string inboxItemId)
    {
        _issueId = issueId;
        _inboxItemId = inboxItemId;
    }

    public async Task<IssueNotification?> ExecuteAsync(IMaterializedViewsReadContext readContext)
    {
        // Ordering by CreatedAt descending before FirstOrDefaultAsync makes the newest matching
        // row win when several share the key.
        return await readContext.View<InboxItemVNextView>()
            .Where(x => x.IssueId == _issueId && x.InboxItemId == _inboxItemId)
            .OrderByDescending(x => x.CreatedAt)
            .Select(x => new IssueNotification { Id = x.ViewId, IssueId = x.IssueId })
            .FirstOrDefaultAsync();
    }
}
