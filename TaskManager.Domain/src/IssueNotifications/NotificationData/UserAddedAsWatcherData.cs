/*
 * Builds and reads the data of an added-as-watcher notification. Build stores the editor id's
 * value under "editorUserId"; Parse reads it back, leaving EditorUserId null when the entry is
 * missing or not a string.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.IssueNotifications.NotificationData;

public class UserAddedAsWatcherData
{
    public Id<User>? EditorUserId { get; private set; }

    private UserAddedAsWatcherData()
    {
    }

    public static IReadOnlyDictionary<string, object> Build(Id<User> editorUserId)
    {
        return new Dictionary<string, object>
        {
            ["editorUserId"] = editorUserId.Value
        };
    }

    public static UserAddedAsWatcherData Parse(IReadOnlyDictionary<string, object> data)
    {
        return new UserAddedAsWatcherData
        {
            EditorUserId = data.GetIdProperty<User>("editorUserId")
        };
    }
}
