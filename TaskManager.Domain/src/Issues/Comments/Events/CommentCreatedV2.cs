/*
 * Comment creation event with V1's fields plus TargetUserIds, marked obsolete in favour of V4 and
 * lacking any public constructor.
 */
namespace TaskManager.Domain.Issues.Comments.Events
{
  using System;
  using System.Collections.Generic;
  using TaskManager.Common;
  using TaskManager.Domain.IssueNotifications;
  using TaskManager.Domain.Users;
  using TaskManager.EventSourcing.Events;

  [Obsolete("Use CommentCreatedV4 instead")]
  public class CommentCreatedV2 : DomainEvent
  {
    protected CommentCreatedV2()
    {
    }

    public Id<User> AuthorUserId { get; protected set; }

    public Id<Comment> CommentId { get; protected set; }

    public string Text { get; protected set; }

    public DateTime DateCreated { get; protected set; }

    public Id<Issue> IssueId { get; protected set; }

    public long? AttachmentId { get; protected set; }

    /// <summary>
    /// The list of target users, the one field V1 does not have.
    /// </summary>
    public IReadOnlyList<Id<User>> TargetUserIds { get; protected set; }
  }
}
