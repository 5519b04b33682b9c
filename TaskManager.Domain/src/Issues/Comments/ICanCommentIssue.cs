/*
 * Capability to comment on an issue. Through inheritance it also grants adding attachments.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.Issues.Comments;

public interface ICanCommentIssue : ICanAddAttachment
{
    Id<User> UserId { get; }
}
