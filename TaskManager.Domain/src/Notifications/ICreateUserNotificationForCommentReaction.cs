/*
 * Builds a user notification for a reaction on a comment, given the recipient, the comment and its
 * author, the issue, the reacting user and the reaction type.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Issues.Comments;
using TaskManager.Domain.Reactions;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.Notifications;

public interface ICreateUserNotificationForCommentReaction
{
    public UserNotification CreateForCommentReaction(Id<User> userId, Id<Comment> commentId, Id<User> commentAuthorUserId,
        Id<Issue> issueId, Id<User> reactionUserId, ReactionType reactionType);
}
