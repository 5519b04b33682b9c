/*
 * Carries one replacement text for a comment, along with the issue, comment and editor ids; it is
 * marked obsolete so that callers are pointed to ChangeComment.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Issues.Comments;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Issues
{
    [Obsolete("Use ChangeComment instead")]
    public class ChangeCommentText : Command
    {
        public Id<Issue> IssueId { get; set; }
        public Id<User> EditorId { get; set; }
        public string Text { get; set; }
        public Id<Comment> CommentId { get; set; }
    }
}
