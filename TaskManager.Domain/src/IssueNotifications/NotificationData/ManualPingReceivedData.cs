/*
 * Builds and reads the data of a manual-ping notification: the source user who pinged and the
 * target user who was pinged. Parse sets each id only when its key is present.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.IssueNotifications.NotificationData;

public class ManualPingReceivedData
{
    public Id<User>? SourceUserId { get; private set; }
    public Id<User>? TargetUserIdId { get; private set; }

    private ManualPingReceivedData()
    {
    }

    public static IReadOnlyDictionary<string, object> Build(Id<User> sourceUserId, Id<User> targetUserId)
    {
        return new Dictionary<string, object>
        {
            ["sourceUserId"] = sourceUserId.Value,
            ["targetUserId"] = targetUserId.Value,
        };
    }

    public static ManualPingReceivedData Parse(IReadOnlyDictionary<string, object> data)
    {
        ManualPingReceivedData notification = new();

        // Unlike GetIdProperty, this converts any stored value with ToString, so a non-string
        // value still yields an id.
        if (data.TryGetValue("sourceUserId", out var commentId))
        {
            notification.SourceUserId = new Id<User>(commentId.ToString());
        }

        if (data.TryGetValue("targetUserId", out var userId))
        {
            notification.TargetUserIdId = new Id<User>(userId.ToString());
        }

        return notification;
    }
}
