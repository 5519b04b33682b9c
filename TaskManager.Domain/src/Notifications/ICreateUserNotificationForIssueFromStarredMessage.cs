/*
 * Builds a user notification for an issue created from a starred message, given the recipient and
 * the issue.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.Notifications;

public interface ICreateUserNotificationForIssueFromStarredMessage
{
    public UserNotification CreateForIssueFromStarredMessage(Id<User> userId, Id<Issue> issueId);
}
