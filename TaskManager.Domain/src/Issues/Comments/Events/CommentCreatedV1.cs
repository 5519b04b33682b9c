/*
 * Earliest comment creation event shape, marked obsolete in favour of V4; it has no public
 * constructor, so instances get their values only through the protected setters.
 */
namespace TaskManager.Domain.Issues.Comments.Events
{
  using System;
  using TaskManager.Common;
  using TaskManager.Domain.IssueNotifications;
  using TaskManager.Domain.Users;
  using TaskManager.EventSourcing.Events;

  [Obsolete("Use CommentCreatedV4 instead")]
  public class CommentCreatedV1 : DomainEvent
  {
    protected CommentCreatedV1()
    {
    }

    public Id<User> AuthorUserId { get; protected set; }

    public Id<Comment> CommentId { get; protected set; }

    public string Text { get; protected set; }

    public DateTime DateCreated { get; protected set; }

    public Id<Issue> IssueId { get; protected set; }

    /// <summary>
    /// Nullable: a comment of this shape holds at most one attachment id.
    /// </summary>
    public long? AttachmentId { get; protected set; }
  }
}
