/*
 * Command to remove a comment from an issue on behalf of an editor.
 */
using TaskManager.Common;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Issues;

public class DeleteComment : Command
{
    public Id<Domain.Issues.Issue> IssueId { get; set; }
    public Id<Domain.Users.User> EditorId { get; set; }
    public Id<Domain.Issues.Comments.Comment> CommentId { get; set; }
}
