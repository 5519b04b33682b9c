/*
 * A list of notification ids picked for dismissal, plus one shared, initially empty instance.
 */
using TaskManager.Common;

namespace TaskManager.Domain.IssueNotifications;

public class DismissedNotificationsIds(IEnumerable<Id<IssueNotification>> ids) : List<Id<IssueNotification>>(ids)
{
    public new static readonly DismissedNotificationsIds Empty = new(Enumerable.Empty<Id<IssueNotification>>());
}
