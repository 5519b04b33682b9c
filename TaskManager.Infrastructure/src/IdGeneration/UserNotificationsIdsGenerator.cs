/*
 * Makes user notification ids by taking the next number from one injected generator and appending
 * ':un:' plus a fixed tag for each kind of notification. All kinds draw from the same sequence,
 * and no user id appears in these ids.
 */
using TaskManager.Common;
using TaskManager.Common.IdGeneration;
using TaskManager.Domain.Notifications;

namespace TaskManager.Infrastructure.IdGeneration;

public class UserNotificationsIdsGenerator : IGenerateUserNotificationIds
{
    private readonly IGenerateIdentifier _idGenerator;

    public UserNotificationsIdsGenerator(IGenerateIdentifier idGenerator)
    {
        _idGenerator = idGenerator;
    }

    /// <summary>
    /// If the generator's next number is 123, this returns '123:un:ping'; each call advances the
    /// shared sequence.
    /// </summary>
    public Id<UserNotification> GenerateForIssuePing()
    {
        return $"{_idGenerator.Next()}:un:ping";
    }
    
    public Id<UserNotification> GenerateForIssueComment()
    {
        return $"{_idGenerator.Next()}:un:comment";
    }

    public Id<UserNotification> GenerateForIssueMovedToReview()
    {
        return $"{_idGenerator.Next()}:un:moved-to-review";
    }

    public Id<UserNotification> GenerateForCommentReaction()
    {
        return $"{_idGenerator.Next()}:un:comment-reaction";
    }

    public Id<UserNotification> GenerateForIssueFromStarredMessage()
    {
        return $"{_idGenerator.Next()}:un:starred-issue";
    }

    public Id<UserNotification> GenerateForUserBecameProTeamMember()
    {
        return $"{_idGenerator.Next()}:un:became-pro-team-member";
    }
}
