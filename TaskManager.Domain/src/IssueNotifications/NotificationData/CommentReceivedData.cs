/*
 * Builds and reads the data of a comment-received notification. Build stores the comment id's
 * value under "commentId"; Parse reads it back, leaving CommentId null when the key is missing or
 * its value isn't a string.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues.Comments;

namespace TaskManager.Domain.IssueNotifications.NotificationData;

public class CommentReceivedData
{
    public Id<Comment>? CommentId { get; private set; }

    private CommentReceivedData()
    {
    }

    public static IReadOnlyDictionary<string, object> Build(Id<Comment> commentId)
    {
        return new Dictionary<string, object>
        {
            ["commentId"] = commentId.Value
        };
    }

    public static CommentReceivedData Parse(IReadOnlyDictionary<string, object> data)
    {
        return new CommentReceivedData
        {
            CommentId = data.GetIdProperty<Comment>("commentId")
        };
    }
}
