/*
 * Builds UserNotification instances for several triggers. Each one gets a fixed type string, an id
 * from the matching generator method, the recipient user and a string dictionary of related ids
 * and values. The id generator is the only state. Each trigger has its own interface, so a caller
 * can depend on one creation method. Type strings and data keys are literals, so any code that
 * reads them must match them exactly.
 */
using TaskManager.Common;
using TaskManager.Domain.IssuePings;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Issues.Comments;
using TaskManager.Domain.Reactions;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.Notifications;

public class UserNotificationFactory : ICreateUserNotificationForIssueComment,
    ICreateUserNotificationForIssuePing,
    ICreateUserNotificationForIssueMovedToReview,
    ICreateUserNotificationForCommentReaction,
    ICreateUserNotificationForIssueFromStarredMessage,
    ICreateUserNotificationForUserBecameProTeamMember
{
    /// <summary>
    /// Supplies a separate id-generation method for each notification kind.
    /// </summary>
    private readonly IGenerateUserNotificationIds _idGenerator;

    public UserNotificationFactory(IGenerateUserNotificationIds idGenerator)
    {
        _idGenerator = idGenerator;
    }

    /// <summary>
    /// The Id arguments go into the string dictionary through Id's conversion to string, and
    /// recording is stored as the bool text "True" or "False".
    /// </summary>
    public UserNotification CreateForIssueComment(Id<User> userId, Id<Comment> commentId, Id<User> authorUserId, Id<Issue> issueId, string commentText, bool recording)
    {
        return new UserNotification(
            "IssueCommentCreated",
            _idGenerator.GenerateForIssueComment(),
            userId,
            new Dictionary<string, string>
            {
                { "AuthorUserId", authorUserId },
                { "CommentId", commentId },
                { "IssueId", issueId },
                { "CommentText", commentText },
                { "Recording", recording.ToString() }
            });
    }

    /// <summary>
    /// userId is the recipient, and authorUserId is stored only in the data.
    /// </summary>
    public UserNotification CreateForIssuePing(Id<User> userId, Id<IssuePings.IssuePings> pingId, Id<User> authorUserId, Id<Issue> issueId)
    {
        return new UserNotification(
            "IssuePingCreated",
            _idGenerator.GenerateForIssuePing(),
            userId,
            new Dictionary<string, string>
            {
                { "AuthorUserId", authorUserId },
                { "PingId", pingId },
                { "IssueId", issueId }
            });
    }

    /// <summary>
    /// targetUserId becomes the notification's owner, and the author goes into the data.
    /// </summary>
    public UserNotification CreateForIssueMovedToReview(Id<User> targetUserId, Id<User> authorUserId, Id<Issue> issueId)
    {
        return new UserNotification(
            "IssueMovedToReview",
            _idGenerator.GenerateForIssueMovedToReview(),
            targetUserId,
            new Dictionary<string, string>
            {
                { "AuthorUserId", authorUserId },
                { "IssueId", issueId }
            });
    }

    /// <summary>
    /// userId is the recipient, kept apart from commentAuthorUserId and reactionUserId.
    /// ReactionType.ToString stores the raw value, for example "Like".
    /// </summary>
    public UserNotification CreateForCommentReaction(Id<User> userId, Id<Comment> commentId, Id<User> commentAuthorUserId, Id<Issue> issueId, Id<User> reactionUserId, ReactionType reactionType)
    {
        return new UserNotification(
            "IssueCommentReactionAdded",
            _idGenerator.GenerateForCommentReaction(),
            userId,
            new Dictionary<string, string>
            {
                { "CommentAuthorUserId", commentAuthorUserId.Value },
                { "CommentId", commentId.Value },
                { "IssueId", issueId.Value },
                { "ReactionUserId", reactionUserId.Value },
                { "ReactionType", reactionType.ToString() },
            });
    }

    public UserNotification CreateForIssueFromStarredMessage(Id<User> userId, Id<Issue> issueId)
    {
        return new UserNotification(
            "IssueFromStarredMessageCreated",
            _idGenerator.GenerateForIssueFromStarredMessage(),
            userId,
            new Dictionary<string, string>
            {
                { "IssueId", issueId.Value }
            });
    }

    /// <summary>
    /// Passes null data, so the created event's Data is null for this kind.
    /// </summary>
    public UserNotification CreateForUserBecameProTeamMember(Id<User> userId)
    {
        return new UserNotification(
            "UserBecameProTeamMember",
            _idGenerator.GenerateForUserBecameProTeamMember(),
            userId,
            null);
    }
}
