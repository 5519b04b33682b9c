/*
 * Builds and reads the data of an issue-resolved notification. Build stores the resolver id's
 * value under "resolverUserId"; Parse reads it back, leaving ResolverUserId null when the entry is
 * missing or not a string.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.IssueNotifications.NotificationData;

public class IssueResolvedData
{
    public Id<User>? ResolverUserId { get; private set; }

    private IssueResolvedData()
    {
    }

    public static IReadOnlyDictionary<string, object> Build(Id<User> userId)
    {
        return new Dictionary<string, object>
        {
            ["resolverUserId"] = userId.Value
        };
    }

    public static IssueResolvedData Parse(IReadOnlyDictionary<string, object> data)
    {
        return new IssueResolvedData
        {
            ResolverUserId = data.GetIdProperty<User>("resolverUserId")
        };
    }
}
