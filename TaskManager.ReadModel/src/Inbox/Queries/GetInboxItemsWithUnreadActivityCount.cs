using Microsoft.EntityFrameworkCore;
using TaskManager.Common.ReadModel;

namespace TaskManager.ReadModel.Inbox.Queries;

/// <summary>
/// Counts the inbox items that hold at least one notification the user has not seen yet.
/// </summary>
public class GetInboxItemsWithUnreadActivityCount : IAsyncQuery<int>
{
    public async Task<int> ExecuteAsync(IMaterializedViewsReadContext readContext)
    {
        return await readContext.View<InboxItemVNextView>()
            .Where(x => x.InboxItemId != null && x.InboxItemId != "")
            .Join(readContext.View<NewActivityBoxItemView>(),
                item => item.ViewId,
                notSeen => notSeen.NotificationId,
                (item, _) => item.InboxItemId)
            .Distinct()
            .CountAsync();
    }
}
