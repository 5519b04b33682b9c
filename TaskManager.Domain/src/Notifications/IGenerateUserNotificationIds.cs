/*
 * Generates user notification ids, with one method for each of six notification kinds. None of the
 * methods takes an argument, so unlike the other generators here, these ids are not derived from
 * an issue or user id.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.Notifications;

public interface IGenerateUserNotificationIds : IGenerateEntityIdentifier
{
    public Id<UserNotification> GenerateForIssuePing();
    public Id<UserNotification> GenerateForIssueComment();
    public Id<UserNotification> GenerateForIssueMovedToReview();
    public Id<UserNotification> GenerateForCommentReaction();
    public Id<UserNotification> GenerateForIssueFromStarredMessage();
    public Id<UserNotification> GenerateForUserBecameProTeamMember();
}
