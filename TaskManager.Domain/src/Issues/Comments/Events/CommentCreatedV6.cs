/*
 * Current comment creation event and the only creation version with public constructors. Besides
 * V5's fields it carries AttachmentsIds, a collection of attachment ids, alongside the single
 * nullable AttachmentId, which neither constructor assigns. The second constructor runs the first
 * and then copies the properties common to events from a source event, so a new event can be
 * derived from an existing one.
 */
namespace TaskManager.Domain.Issues.Comments.Events
{
  using System;
  using System.Collections.Generic;
  using TaskManager.Common;
  using TaskManager.Domain.IssueNotifications;
  using TaskManager.Domain.Users;
  using TaskManager.EventSourcing.Events;

  public class CommentCreatedV6 : DomainEvent, IChangeIssueNotifications
  {
    protected CommentCreatedV6()
    {
    }

    /// <summary>
    /// Assigns every property except AttachmentId, which stays null.
    /// </summary>
    public CommentCreatedV6(
      Id<User> authorUserId,
      Id<User> issueOwnerId,
      Id<Issue> issueId,
      Id<Comment> commentId,
      IReadOnlyCollection<CommentContent> contents,
      IReadOnlyCollection<CommentMention> mentions,
      IReadOnlyCollection<long> attachmentsIds,
      DateTime dateCreated)
    {
      this.AuthorUserId = authorUserId;
      this.IssueOwnerId = issueOwnerId;
      this.IssueId = issueId;
      this.CommentId = commentId;
      this.Contents = contents;
      this.DateCreated = dateCreated;
      this.Mentions = mentions;
      this.AttachmentsIds = attachmentsIds;
    }

    /// <summary>
    /// Runs the first constructor before CloneCommonProperties, so the field values are set first
    /// and the common properties come from sourceEvent.
    /// </summary>
    public CommentCreatedV6(
      Id<User> authorUserId,
      Id<User> issueOwnerId,
      Id<Issue> issueId,
      Id<Comment> commentId,
      IReadOnlyCollection<CommentContent> contents,
      IReadOnlyCollection<CommentMention> Mentions,
      IReadOnlyCollection<long> attachmentsIds,
      DateTime dateCreated,
      IDomainEvent sourceEvent)
      : this(
          authorUserId,
          issueOwnerId,
          issueId,
          commentId,
          contents,
          Mentions,
          attachmentsIds,
          dateCreated)
    {
      this.CloneCommonProperties(sourceEvent);
    }

    public Id<User> AuthorUserId { get; protected set; }

    public Id<Comment> CommentId { get; protected set; }

    public IReadOnlyCollection<CommentContent> Contents { get; protected set; }

    public DateTime DateCreated { get; protected set; }

    public Id<Issue> IssueId { get; protected set; }

    public Id<User> IssueOwnerId { get; protected set; }

    /// <summary>
    /// Neither constructor assigns this, so it is null unless set through the protected setter.
    /// </summary>
    public long? AttachmentId { get; protected set; }

    public IReadOnlyCollection<CommentMention> Mentions { get; protected set; }

    /// <summary>
    /// All attachment ids of the comment, in place of the single AttachmentId used by V1 to V5.
    /// </summary>
    public IReadOnlyCollection<long> AttachmentsIds { get; protected set; }

    /// <summary>
    /// Satisfies IChangeIssueNotifications by returning the stored IssueId.
    /// </summary>
    public Id<Issue> GetIssueId()
    {
      return this.IssueId;
    }
  }
}
