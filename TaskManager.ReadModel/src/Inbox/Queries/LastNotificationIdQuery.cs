using Microsoft.EntityFrameworkCore;
using TaskManager.Common.ReadModel;

namespace TaskManager.ReadModel.Inbox.Queries;

/// <summary>
/// The newest not yet seen notification of an issue created up to the given time; null when there
/// is none, so there is nothing to mark as seen.
/// </summary>
public class LastNotificationIdQuery : IAsyncQuery<string?>
{
    private readonly string _issueId;
    private readonly DateTime _until;

    public LastNotificationIdQuery(string issueId, DateTime until)
    {
        _issueId = issueId;
        _until = until;
    }

    public async Task<string?> ExecuteAsync(IMaterializedViewsReadContext readContext)
    {
        return await readContext.View<NewActivityBoxItemView>()
            .Where(x => x.IssueId == _issueId && x.CreatedAt <= _until)
            .OrderByDescending(x => x.CreatedAt)
            .Select(x => x.NotificationId)
            .FirstOrDefaultAsync();
    }
}
