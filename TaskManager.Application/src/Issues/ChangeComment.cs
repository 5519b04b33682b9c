/*
 * Defines the ChangeComment command, which names a comment on an issue, the editor making the
 * change, a sequence of changes, and optional mentions. TextContentChange is the change type
 * declared here and carries optional new text. Mention has the same three fields as the mention
 * type used when adding a comment.
 */
using System.Collections.Generic;
using TaskManager.Application.Collaborators;
using TaskManager.Domain.Issues;
using TaskManager.Common;
using TaskManager.Domain.Issues.Comments;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Issues;

public partial class ChangeComment : Command
{
    public Id<Issue> IssueId { get; set; }
    public Id<User> EditorId { get; set; }
    /// <summary>
    /// Each element is one change typed only as IChangeComment, so the sequence can mix change
    /// kinds.
    /// </summary>
    public IEnumerable<IChangeComment> Changes { get; set; }
    public Id<Comment> CommentId { get; set; }
    public ChangeComment.Mention[]? Mentions { get; set; }
    
    public ChangeComment()
    {
    }

    public class TextContentChange : IChangeComment
    {
        public string? Text { get; set; }
    }

    public class Mention
    {
        public string MentionedText { get; set; }
        public CommentMentionType MentionedType { get; set; }
        public string MentionedId { get; set; }
    }
}
