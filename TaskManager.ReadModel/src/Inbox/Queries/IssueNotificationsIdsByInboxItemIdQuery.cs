/*
 * Lists every notification row whose inbox item id equals the given one, giving its view id and
 * issue id. An id that matches no row yields an empty list.
 */
using Microsoft.EntityFrameworkCore;
using TaskManager.Common.ReadModel;
using TaskManager.ReadModel.Inbox.Contract;

namespace TaskManager.ReadModel.Inbox.Queries;

/// <summary>
/// The notifications behind one inbox item.
/// </summary>
public class IssueNotificationsIdsByInboxItemIdQuery : IAsyncQuery<IReadOnlyCollection<IssueNotification>>
{
    private readonly string _inboxItemId;

    public IssueNotificationsIdsByInboxItemIdQuery(string inboxItemId)
    {
        _inboxItemId = inboxItemId;
    }

    public async Task<IReadOnlyCollection<IssueNotification>> ExecuteAsync(IMaterializedViewsReadContext readContext)
    {
        // The filter and the two-column projection run in the database.
        return await readContext.View<InboxItemVNextView>()
            .Where(x => x.InboxItemId == _inboxItemId)
            .Select(x => new IssueNotification { Id = x.ViewId, IssueId = x.IssueId })
            .ToListAsync();
    }
}
