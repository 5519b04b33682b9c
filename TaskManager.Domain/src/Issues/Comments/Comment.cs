/*
 * Holds one issue comment as an event-sourced entity. Each public change method checks its input
 * and applies an event, and the private When overload for that event type is where the fields
 * change, so replaying stored events rebuilds the same state. Contents holds at most one item per
 * content type, because ReplaceContent swaps out the old item of the new one's type. CreateFor
 * only builds the creation event, and reactions stay unique per user and type because each change
 * checks for the reaction before applying its event.
 */
namespace TaskManager.Domain.Issues.Comments
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using TaskManager.Common;
  using TaskManager.Common.Exceptions;
  using TaskManager.Domain.Collaborators;
  using TaskManager.Domain.Issues.Comments.Events;
  using TaskManager.Domain.Issues.Comments.Events.CommentAttachmentDetached;
  using TaskManager.Domain.Issues.Events.IssueArchived;
  using TaskManager.Domain.Issues.Exceptions;
  using TaskManager.Domain.Reactions;
  using TaskManager.Domain.Users;
  using TaskManager.EventSourcing;
  using TaskManager.EventSourcing.Events;

  /// <summary>
  /// A comment inside an issue whose state is rebuilt from its events; the issue routes every
  /// comment event to it by CommentId.
  /// </summary>
  public class Comment : EventSourcedEntity<Comment>, IComment
  {
    /// <summary>
    /// At most one entry per content run-time type; ReplaceContent keeps it that way.
    /// </summary>
    private readonly List<CommentContent> _contents = new();
    private readonly List<long> _attachmentsIds = new();
    private readonly List<CommentReaction> _reactions = new();
    /// <summary>
    /// Null until an event or the archive constructor sets it, and null again when an event carries
    /// no mentions; GetMentions turns null into an empty collection.
    /// </summary>
    private List<CommentMention>? _mentions;

    /// <summary>
    /// Rebuilds the comment by replaying its stored events up to the given stream version.
    /// </summary>
    public Comment(IEnumerable<IEvent> domainEvents, int streamVersion)
        : base(domainEvents, streamVersion)
    {
    }

    /// <summary>
    /// Builds the comment from an issue archive snapshot, taking its version from the archive event
    /// so that later events continue after it.
    /// </summary>
    internal Comment(Id<Issue> issueId, Id<Comment> id, Id<User> authorUserId, IEnumerable<CommentReaction> reactions, IEnumerable<CommentMention>? mentions, IEnumerable<long>? attachmentsIds, IssueArchivedV5 @event)
        : base(@event.Version)
    {
      this.Id = id;
      this.IssueId = issueId;
      this.AuthorUserId = authorUserId;
      this._reactions.AddRange(reactions);
      // Null mentions leave _mentions null, while null attachment ids below become an empty list.
      this._mentions = mentions?.ToList();
      this._attachmentsIds.AddRange(attachmentsIds ?? Array.Empty<long>());
    }

    public override Id<Comment> Id { get; protected set; }

    public Id<Issue> IssueId { get; protected set; }

    public Id<User> AuthorUserId { get; protected set; }

    public DateTime DateCreated { get; protected set; }

    public IReadOnlyCollection<CommentContent> Contents => _contents;

    public IReadOnlyCollection<long> AttachmentsIds => _attachmentsIds;

    public IReadOnlyCollection<CommentReaction> GetReactions() => _reactions;

    /// <summary>
    /// The cast gives the null-coalescing operator one type for both the list and the empty array.
    /// </summary>
    public IReadOnlyCollection<CommentMention> GetMentions() => (IReadOnlyCollection<CommentMention>?)_mentions ?? Array.Empty<CommentMention>();

    public bool HasAttachment(long attachmentId) => _attachmentsIds.Contains(attachmentId);

    /// <summary>
    /// Only builds the creation event; the issue applies it. At least one content is required and
    /// at most one of each content type.
    /// </summary>
    public static CommentCreatedV6 CreateFor(Issue issue, Id<User> authorUserId, Id<Comment> id, IReadOnlyCollection<CommentContent> contents, IReadOnlyCollection<CommentMention> mentions, IReadOnlyCollection<long> attachmentsIds, DateTime dateCreated)
    {
      Assert.ArgumentNotNull<ArgumentRequired>(issue, nameof(issue));
      // A null collection makes contents?.Any() null, which is not true, so null and empty both
      // fail with CommentContentRequired.
      Assert.True<CommentContentRequired>(contents?.Any() == true);
      // Groups by run-time type; e.g. two TextContent items form one group of two and fail.
      Assert.True<OnlyOneContentPerTypeSupported>(contents!.GroupBy(x => x.GetType()).All(x => x.Count() == 1));

      // The issue's CreatorId and Id are copied into the event; null attachment ids become an
      // empty array, but mentions pass through as given.
      return new CommentCreatedV6(authorUserId, issue.CreatorId, issue.Id, id, contents, mentions, attachmentsIds ?? Array.Empty<long>(), dateCreated);
    }

    private void When(CommentCreatedV6 commentCreated)
    {
      this.Id = commentCreated.CommentId;
      this.IssueId = commentCreated.IssueId;
      this.AuthorUserId = commentCreated.AuthorUserId;
      this.DateCreated = commentCreated.DateCreated;
      // A stored event with null contents or attachment ids is read as empty.
      this._contents.AddRange(commentCreated.Contents ?? Array.Empty<CommentContent>());
      this._mentions = commentCreated.Mentions?.ToList();
      this._attachmentsIds.AddRange(commentCreated.AttachmentsIds ?? Array.Empty<long>());
    }

    public void ChangeText(Collaborator editor, string text)
    {
      Assert.ArgumentNotNull<ArgumentRequired>(editor, nameof(editor));
      // Whitespace-only text is rejected here, while SetTranscription does not check its text.
      Assert.False<CommentTextRequired>(string.IsNullOrWhiteSpace(text));

      this.Apply(new CommentTextChangedV1(editor.UserId, this.Id, this.IssueId, text));
    }

    private void When(CommentTextChangedV1 textChanged)
    {
      // Replaces only the previous TextContent; a transcription stays in place.
      this.ReplaceContent(new TextContent(textChanged.Text));
    }

    public void SetTranscription(Collaborator editor, string text, double? confidence)
    {
      Assert.ArgumentNotNull<ArgumentRequired>(editor, nameof(editor));

      this.Apply(new CommentTranscriptionChangedV1(editor.UserId, this.Id, this.IssueId, text, confidence));
    }

    private void When(CommentTranscriptionChangedV1 transcriptionChanged)
    {
      // Replaces only the previous TranscriptionContent; the text content stays in place.
      this.ReplaceContent(new TranscriptionContent(transcriptionChanged.Text, transcriptionChanged.Confidence));
    }

    public void ChangeMentions(Collaborator editor, IReadOnlyCollection<CommentMention>? mentions)
    {
      Assert.ArgumentNotNull<ArgumentRequired>(editor, nameof(editor));

      // Null passes through the null-forgiving operator, and the matching When then sets the
      // mentions back to null.
      this.Apply(new CommentMentionsChangedV1(editor.UserId, this.Id, this.IssueId, mentions!));
    }

    private void When(CommentMentionsChangedV1 mentionsChanged)
    {
      this._mentions = mentionsChanged.Mentions?.ToList();
    }

    /// <summary>
    /// A user has at most one reaction of a type; adding it again changes nothing.
    /// </summary>
    public void AddReaction(ReactionType reactionType, Id<User> userId)
    {
      Assert.ArgumentNotNull<ArgumentRequired>(reactionType, nameof(reactionType));

      // Checking first keeps duplicate reactions and redundant events out of the stream; the same
      // type from the same user a second time applies nothing.
      if (!this.HasReaction(reactionType, userId))
      {
        // The comment's author is carried in the event alongside the reacting user.
        this.Apply(new CommentReactionAddedV1(this.Id, this.IssueId, this.AuthorUserId, userId, reactionType));
      }
    }

    private void When(CommentReactionAddedV1 reactionAdded)
    {
      this._reactions.Add(new CommentReaction(reactionAdded.ReactionType, reactionAdded.UserId));
    }

    public void RemoveReaction(ReactionType reactionType, Id<User> userId)
    {
      Assert.ArgumentNotNull<ArgumentRequired>(reactionType, nameof(reactionType));

      // Removing a reaction that is not there applies no event.
      if (this.HasReaction(reactionType, userId))
      {
        this.Apply(new CommentReactionRemovedV1(this.Id, this.IssueId, this.AuthorUserId, userId, reactionType));
      }
    }

    private void When(CommentReactionRemovedV1 reactionRemoved)
    {
      // RemoveAll drops every matching entry, although AddReaction keeps at most one.
      this._reactions.RemoveAll(x => x.UserId == reactionRemoved.UserId && x.Reaction == reactionRemoved.ReactionType);
    }

    private void When(CommentAttachmentDetachedV1 attachmentDetached)
    {
      // List.Remove drops only the first matching id and does nothing when the id is absent.
      this._attachmentsIds.Remove(attachmentDetached.AttachmentId);
    }

    private bool HasReaction(ReactionType reactionType, Id<User> userId)
    {
      return this._reactions.Any(x => x.UserId == userId && x.Reaction == reactionType);
    }

    private void ReplaceContent(CommentContent content)
    {
      // Matches on exact run-time type, so a subclass of a content type counts as a different type
      // and would be kept alongside it.
      this._contents.RemoveAll(x => x.GetType() == content.GetType());
      this._contents.Add(content);
    }
  }
}
