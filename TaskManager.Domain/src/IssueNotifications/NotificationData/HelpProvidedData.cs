/*
 * Builds and reads the data of a help-provided notification. Build stores the helper id's value
 * under "helperUserId"; Parse reads it back, leaving HelperUserId null when the entry is missing
 * or not a string.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.IssueNotifications.NotificationData;

public class HelpProvidedData
{
    public Id<User>? HelperUserId { get; private set; }

    private HelpProvidedData()
    {
    }

    public static IReadOnlyDictionary<string, object> Build(Id<User> userId)
    {
        return new Dictionary<string, object>
        {
            ["helperUserId"] = userId.Value
        };
    }

    public static HelpProvidedData Parse(IReadOnlyDictionary<string, object> data)
    {
        return new HelpProvidedData
        {
            HelperUserId = data.GetIdProperty<User>("helperUserId")
        };
    }
}
