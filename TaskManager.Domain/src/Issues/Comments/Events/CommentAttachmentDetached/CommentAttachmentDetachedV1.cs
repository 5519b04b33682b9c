/*
 * Event recording that an editor detached one attachment from a comment on an issue.
 */
namespace TaskManager.Domain.Issues.Comments.Events.CommentAttachmentDetached
{
  using TaskManager.Common;
  using TaskManager.Domain.Users;
  using TaskManager.EventSourcing.Events;

  public class CommentAttachmentDetachedV1 : DomainEvent
  {
    protected CommentAttachmentDetachedV1()
    {
    }

    /// <summary>
    /// Argument order is editor, comment, issue, attachment, which differs from the order of
    /// assignments.
    /// </summary>
    public CommentAttachmentDetachedV1(Id<User> editorUserId, Id<Comment> commentId, Id<Issue> issueId, long attachmentId)
    {
      this.EditorUserId = editorUserId;
      this.IssueId = issueId;
      this.CommentId = commentId;
      this.AttachmentId = attachmentId;
    }

    public Id<User> EditorUserId { get; protected set; }

    public Id<Comment> CommentId { get; protected set; }

    public Id<Issue> IssueId { get; protected set; }

    /// <summary>
    /// A plain long, not a typed Id like the other identifiers.
    /// </summary>
    public long AttachmentId { get; protected set; }
  }
}
