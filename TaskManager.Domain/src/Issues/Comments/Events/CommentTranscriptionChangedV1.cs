/*
 * Event recording that an editor set new transcription text on a comment, with an optional
 * confidence value.
 */
namespace TaskManager.Domain.Issues.Comments.Events
{
  using TaskManager.Common;
  using TaskManager.Domain.Users;
  using TaskManager.EventSourcing.Events;

  public class CommentTranscriptionChangedV1 : DomainEvent
  {
    protected CommentTranscriptionChangedV1()
    {
    }

    /// <summary>
    /// Both text and confidence are stored as passed, with no range or null checks here.
    /// </summary>
    public CommentTranscriptionChangedV1(Id<User> editorUserId, Id<Comment> commentId, Id<Issue> issueId, string text, double? confidence)
    {
      this.EditorUserId = editorUserId;
      this.IssueId = issueId;
      this.CommentId = commentId;
      this.Text = text;
      this.Confidence = confidence;
    }

    public Id<User> EditorUserId { get; protected set; }

    public Id<Comment> CommentId { get; protected set; }

    public Id<Issue> IssueId { get; protected set; }

    public string Text { get; protected set; }

    /// <summary>
    /// Nullable, so the event can be built with no confidence value at all.
    /// </summary>
    public double? Confidence { get; protected set; }
  }
}
