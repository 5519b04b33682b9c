/*
 * Balloon notification item that adds an issue id and an author user id to the base item's id,
 * data id, type and creation time.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.Infrastructure.PushNotifications.BalloonNotifications.Queue;

namespace TaskManager.Infrastructure.PushNotifications.BalloonNotifications.DataProviders
{
    public interface ISimpleIssueNotificationItem : IBalloonNotificationItem
    {
        Id<Issue> IssueId { get; }

        Id<User> AuthorUserId { get; }
    }
}
