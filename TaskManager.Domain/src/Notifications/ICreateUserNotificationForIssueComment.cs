/*
 * Builds a user notification for an issue comment from the recipient, comment, author and issue
 * ids, plus the comment text and a recording flag.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Issues.Comments;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.Notifications;

public interface ICreateUserNotificationForIssueComment
{
    public UserNotification CreateForIssueComment(Id<User> userId, Id<Comment> commentId, Id<User> authorUserId,
        Id<Issue> issueId, string commentText, bool recording);
}
