/*
 * Comment creation event extending V4's fields with a Mentions collection, exposing its issue for
 * notifications and marked obsolete in favour of V6.
 */
namespace TaskManager.Domain.Issues.Comments.Events
{
  using System;
  using System.Collections.Generic;
  using TaskManager.Common;
  using TaskManager.Domain.IssueNotifications;
  using TaskManager.Domain.Users;
  using TaskManager.EventSourcing.Events;

  [Obsolete("Use CommentCreatedV6 instead")]
  public class CommentCreatedV5 : DomainEvent, IChangeIssueNotifications
  {
    protected CommentCreatedV5()
    {
    }

    public Id<User> AuthorUserId { get; protected set; }

    public Id<Comment> CommentId { get; protected set; }

    public IReadOnlyCollection<CommentContent> Contents { get; protected set; }

    public DateTime DateCreated { get; protected set; }

    public Id<Issue> IssueId { get; protected set; }

    public Id<User> IssueOwnerId { get; protected set; }

    public long? AttachmentId { get; protected set; }

    public IReadOnlyCollection<CommentMention> Mentions { get; protected set; }

    /// <summary>
    /// Satisfies IChangeIssueNotifications by returning the stored IssueId.
    /// </summary>
    public Id<Issue> GetIssueId()
    {
      return this.IssueId;
    }
  }
}
