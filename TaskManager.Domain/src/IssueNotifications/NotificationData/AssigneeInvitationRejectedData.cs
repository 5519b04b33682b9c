/*
 * Builds and reads the data of an assignee-invitation-rejected notification. Build stores the
 * rejecter id's value under "rejecterUserId"; Parse reads it back, leaving RejecterUserId null
 * when the key is missing or its value isn't a string.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.IssueNotifications.NotificationData;

public class AssigneeInvitationRejectedData
{
    public Id<User>? RejecterUserId { get; private set; }

    private AssigneeInvitationRejectedData()
    {
    }

    public static IReadOnlyDictionary<string, object> Build(Id<User> userId)
    {
        return new Dictionary<string, object>
        {
            ["rejecterUserId"] = userId.Value
        };
    }

    public static AssigneeInvitationRejectedData Parse(IReadOnlyDictionary<string, object> data)
    {
        return new AssigneeInvitationRejectedData
        {
            RejecterUserId = data.GetIdProperty<User>("rejecterUserId")
        };
    }
}
