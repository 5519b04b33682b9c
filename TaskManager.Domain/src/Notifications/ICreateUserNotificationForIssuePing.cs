/*
 * Builds a user notification for a ping from the recipient, ping, author and issue ids. The ping
 * type is written IssuePings.IssuePings because the namespace and the class share that name.
 */
using TaskManager.Common;
using TaskManager.Domain.IssuePings;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.Notifications;

public interface ICreateUserNotificationForIssuePing
{
    public UserNotification CreateForIssuePing(Id<User> userId, Id<IssuePings.IssuePings> pingId, Id<User> authorUserId,
        Id<Issue> issueId);
}
