/*
 * Event recording that an editor changed the mentions of a comment on an issue; unlike the
 * creation and reaction events it does not implement IChangeIssueNotifications.
 */
namespace TaskManager.Domain.Issues.Comments.Events
{
  using System.Collections.Generic;
  using TaskManager.Common;
  using TaskManager.Domain.Users;
  using TaskManager.EventSourcing.Events;

  public class CommentMentionsChangedV1 : DomainEvent
  {
    protected CommentMentionsChangedV1()
    {
    }

    /// <summary>
    /// Argument order is editor, comment, issue, mentions; the mentions collection is stored as
    /// passed.
    /// </summary>
    public CommentMentionsChangedV1(Id<User> editorUserId, Id<Comment> commentId, Id<Issue> issueId, IReadOnlyCollection<CommentMention> mentions)
    {
      this.EditorUserId = editorUserId;
      this.IssueId = issueId;
      this.CommentId = commentId;
      this.Mentions = mentions;
    }

    public Id<User> EditorUserId { get; protected set; }

    public Id<Comment> CommentId { get; protected set; }

    public Id<Issue> IssueId { get; protected set; }

    public IReadOnlyCollection<CommentMention> Mentions { get; protected set; }
  }
}
