/*
 * Builds and reads the data of a review-declined notification. Build stores the reviewer id's
 * value under "reviewerUserId"; Parse reads it back, leaving ReviewerUserId null when the entry is
 * missing or not a string.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.IssueNotifications.NotificationData;

public class ReviewDeclinedData
{
    public Id<User>? ReviewerUserId { get; private set; }

    private ReviewDeclinedData()
    {
    }

    public static IReadOnlyDictionary<string, object> Build(Id<User> userId)
    {
        return new Dictionary<string, object>
        {
            ["reviewerUserId"] = userId.Value
        };
    }

    public static ReviewDeclinedData Parse(IReadOnlyDictionary<string, object> data)
    {
        return new ReviewDeclinedData
        {
            ReviewerUserId = data.GetIdProperty<User>("reviewerUserId")
        };
    }
}
