/*
 * Lists the notification rows belonging to any of the given inbox items, each as its view id and
 * issue id.
 */
using Microsoft.EntityFrameworkCore;
using TaskManager.Common.ReadModel;
using TaskManager.ReadModel.Inbox.Contract;

namespace TaskManager.ReadModel.Inbox.Queries;

/// <summary>
/// The notifications behind the given inbox items; ids that match no item give nothing.
/// </summary>
public class IssueNotificationsIdsByInboxItemsIdsQuery : IAsyncQuery<IReadOnlyCollection<IssueNotification>>
{
    private readonly string[] _inboxItemsIds;

    public IssueNotificationsIdsByInboxItemsIdsQuery(string[] inboxItemsIds)
    {
        // A null array becomes empty, so Contains matches nothing and the result is an empty list.
        _inboxItemsIds = inboxItemsIds ?? [];
    }

    public async Task<IReadOnlyCollection<IssueNotification>> ExecuteAsync(IMaterializedViewsReadContext readContext)
    {
        // Contains becomes a set test, so a repeated id in the array does not return a row twice.
        return await readContext.View<InboxItemVNextView>()
            .Where(x => _inboxItemsIds.Contains(x.InboxItemId))
            .Select(x => new IssueNotification { Id = x.ViewId, IssueId = x.IssueId })
            .ToListAsync();
    }
}
