/*
 * Builds and reads the data of a reopen notification. Build stores the opener id's value under
 * "openerUserId"; Parse reads it back, leaving OpenerUserId null when the entry is missing or not
 * a string.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.IssueNotifications.NotificationData;

public class ReopenIssueData
{
    public Id<User>? OpenerUserId { get; private set; }

    private ReopenIssueData()
    {
    }

    public static IReadOnlyDictionary<string, object> Build(Id<User> userId)
    {
        return new Dictionary<string, object>
        {
            ["openerUserId"] = userId.Value
        };
    }

    public static ReopenIssueData Parse(IReadOnlyDictionary<string, object> data)
    {
        return new ReopenIssueData
        {
            OpenerUserId = data.GetIdProperty<User>("openerUserId")
        };
    }
}
