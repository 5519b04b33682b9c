/*
 * Builds and reads the data of a moved-to-review notification. Build stores the requesting user's
 * id value under "reviewRequestingUserId"; Parse reads it back, leaving the property null when the
 * entry is missing or not a string.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.IssueNotifications.NotificationData;

public class MovedToReviewData
{
    public Id<User>? ReviewRequestingUserId { get; private set; }

    private MovedToReviewData()
    {
    }

    public static IReadOnlyDictionary<string, object> Build(Id<User> userId)
    {
        return new Dictionary<string, object>
        {
            ["reviewRequestingUserId"] = userId.Value
        };
    }

    public static MovedToReviewData Parse(IReadOnlyDictionary<string, object> data)
    {
        return new MovedToReviewData
        {
            ReviewRequestingUserId = data.GetIdProperty<User>("reviewRequestingUserId")
        };
    }
}
