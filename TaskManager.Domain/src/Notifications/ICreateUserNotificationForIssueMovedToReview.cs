/*
 * Builds a user notification telling a target user that an author moved an issue to review.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.Notifications;

public interface ICreateUserNotificationForIssueMovedToReview
{
    public UserNotification CreateForIssueMovedToReview(Id<User> targetUserId, Id<User> authorUserId,
        Id<Issue> issueId);
}
