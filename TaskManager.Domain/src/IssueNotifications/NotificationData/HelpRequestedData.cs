/*
 * Builds and reads the data of a help-requested notification. Build stores the requesting user's
 * id value under "helpRequestingUserId"; Parse reads it back, leaving the property null when the
 * entry is missing or not a string.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.IssueNotifications.NotificationData;

public class HelpRequestedData
{
    public Id<User>? HelpRequestingUserId { get; private set; }

    private HelpRequestedData()
    {
    }

    public static IReadOnlyDictionary<string, object> Build(Id<User> userId)
    {
        return new Dictionary<string, object>
        {
            ["helpRequestingUserId"] = userId.Value
        };
    }

    public static HelpRequestedData Parse(IReadOnlyDictionary<string, object> data)
    {
        return new HelpRequestedData
        {
            HelpRequestingUserId = data.GetIdProperty<User>("helpRequestingUserId")
        };
    }
}
