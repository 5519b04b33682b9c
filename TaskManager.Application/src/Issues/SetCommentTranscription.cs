/*
 * Command carrying a transcription, text and confidence, for one comment of an issue.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Issues.Comments;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Issues;

public class SetCommentTranscription : Command
{
    public Id<Issue> IssueId { get; set; }
    public Id<Comment> CommentId { get; set; }
    public Id<User> EditorId { get; set; }
    /// <summary>
    /// Both text and confidence are nullable and are passed through unchanged.
    /// </summary>
    public string? Text { get; set; }
    public double? Confidence { get; set; }
}
