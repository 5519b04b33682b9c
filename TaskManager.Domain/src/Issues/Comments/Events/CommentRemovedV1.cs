/*
 * Event recording that an editor removed a comment from an issue, implementing
 * IChangeIssueNotifications so its issue is exposed through GetIssueId.
 */
namespace TaskManager.Domain.Issues.Comments.Events
{
  using TaskManager.Common;
  using TaskManager.Domain.IssueNotifications;
  using TaskManager.Domain.Issues;
  using TaskManager.Domain.Users;
  using TaskManager.EventSourcing.Events;

  public class CommentRemovedV1 : DomainEvent, IChangeIssueNotifications
  {
    protected CommentRemovedV1()
    {
    }

    /// <summary>
    /// Argument order is editor, comment, issue.
    /// </summary>
    public CommentRemovedV1(Id<User> editorUserId, Id<Comment> commentId, Id<Issue> issueId)
    {
      this.EditorUserId = editorUserId;
      this.IssueId = issueId;
      this.CommentId = commentId;
    }

    public Id<User> EditorUserId { get; protected set; }

    public Id<Comment> CommentId { get; protected set; }

    public Id<Issue> IssueId { get; protected set; }

    /// <summary>
    /// Satisfies IChangeIssueNotifications by returning the stored IssueId.
    /// </summary>
    public Id<Issue> GetIssueId()
    {
      return this.IssueId;
    }
  }
}
