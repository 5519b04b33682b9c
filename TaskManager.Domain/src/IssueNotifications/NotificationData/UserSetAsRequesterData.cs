/*
 * Builds and reads the data of a requester-change notification: the user who made the edit and the
 * previous requester. Build stores both id values under fixed keys; Parse reads each back with
 * GetIdProperty, leaving a property null when its entry is missing or not a string.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.IssueNotifications.NotificationData;

public class UserSetAsRequesterData
{
    public Id<User>? EditorUserId { get; private set; }
    public Id<User>? PreviousUserId { get; private set; }

    private UserSetAsRequesterData()
    {
    }

    public static IReadOnlyDictionary<string, object> Build(Id<User> editorUserId, Id<User> previousUserId)
    {
        return new Dictionary<string, object>
        {
            ["editorUserId"] = editorUserId.Value,
            ["previousUserId"] = previousUserId.Value
        };
    }

    public static UserSetAsRequesterData Parse(IReadOnlyDictionary<string, object> data)
    {
        return new UserSetAsRequesterData
        {
            EditorUserId = data.GetIdProperty<User>("editorUserId"),
            PreviousUserId = data.GetIdProperty<User>("previousUserId")
        };
    }
}
