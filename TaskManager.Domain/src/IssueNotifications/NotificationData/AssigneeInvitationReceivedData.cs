/*
 * Builds and reads the data of an assignee-invitation-received notification. Build stores the
 * inviter id's value under "inviterUserId"; Parse reads it back, leaving InviterUserId null when
 * the key is missing or its value isn't a string.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.IssueNotifications.NotificationData;

public class AssigneeInvitationReceivedData
{
    public Id<User>? InviterUserId { get; private set; }

    private AssigneeInvitationReceivedData()
    {
    }

    public static IReadOnlyDictionary<string, object> Build(Id<User> userId)
    {
        return new Dictionary<string, object>
        {
            ["inviterUserId"] = userId.Value
        };
    }

    public static AssigneeInvitationReceivedData Parse(IReadOnlyDictionary<string, object> data)
    {
        return new AssigneeInvitationReceivedData
        {
            InviterUserId = data.GetIdProperty<User>("inviterUserId")
        };
    }
}
