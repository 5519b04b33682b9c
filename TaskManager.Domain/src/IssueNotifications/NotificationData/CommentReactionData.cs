/*
 * Builds and reads the data of a comment-reaction notification: the comment id, the reacting user
 * id and the reaction type, which is stored as its string form. Parse fills only the keys present
 * and converts any value with ToString instead of requiring a string, so a missing userId leaves
 * UserId at its default.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues.Comments;
using TaskManager.Domain.Reactions;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.IssueNotifications.NotificationData;

public class CommentReactionData
{
    public Id<Comment>? CommentId { get; private set; }
    public Id<User> UserId { get; private set; }
    public ReactionType ReactionType { get; private set; }

    private CommentReactionData()
    {
    }

    public static IReadOnlyDictionary<string, object> Build(Id<Comment> commentId, Id<User> userId, ReactionType reactionType)
    {
        return new Dictionary<string, object>
        {
            ["commentId"] = commentId.Value,
            ["userId"] = userId.Value,
            ["reactionType"] = reactionType.ToString()
        };
    }

    public static CommentReactionData Parse(IReadOnlyDictionary<string, object> data)
    {
        CommentReactionData notification = new();

        if (data.TryGetValue("commentId", out var commentId))
        {
            notification.CommentId = new Id<Comment>(commentId.ToString());
        }

        if (data.TryGetValue("userId", out var userId))
        {
            notification.UserId = new Id<User>(userId.ToString());
        }

        if (data.TryGetValue("reactionType", out var reactionType))
        {
            // The TryParse result is not checked, so rt is assigned whatever TryParse leaves in
            // it, even when the stored text does not parse.
            ReactionType.TryParse(reactionType.ToString(), out ReactionType rt);
            notification.ReactionType = rt;
        }

        return notification;
    }
}
