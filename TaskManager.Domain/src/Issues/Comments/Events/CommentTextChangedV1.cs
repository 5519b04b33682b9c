/*
 * Event recording that an editor replaced the text of a comment on an issue; it does not implement
 * IChangeIssueNotifications.
 */
namespace TaskManager.Domain.Issues.Comments.Events
{
  using TaskManager.Common;
  using TaskManager.Domain.Users;
  using TaskManager.EventSourcing.Events;

  public class CommentTextChangedV1 : DomainEvent
  {
    protected CommentTextChangedV1()
    {
    }

    public CommentTextChangedV1(Id<User> editorUserId, Id<Comment> commentId, Id<Issue> issueId, string text)
    {
      this.EditorUserId = editorUserId;
      this.IssueId = issueId;
      this.CommentId = commentId;
      this.Text = text;
    }

    public Id<User> EditorUserId { get; protected set; }

    public Id<Comment> CommentId { get; protected set; }

    public Id<Issue> IssueId { get; protected set; }

    /// <summary>
    /// Stored as passed; no check for blank text is made here.
    /// </summary>
    public string Text { get; protected set; }
  }
}
