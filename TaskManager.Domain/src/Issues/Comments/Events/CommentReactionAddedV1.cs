/*
 * Event recording that a user added a reaction of a given type to a comment, implementing
 * IChangeIssueNotifications so its issue can be read through GetIssueId.
 */
namespace TaskManager.Domain.Issues.Comments.Events
{
  using TaskManager.Common;
  using TaskManager.Domain.IssueNotifications;
  using TaskManager.Domain.Reactions;
  using TaskManager.Domain.Users;
  using TaskManager.EventSourcing.Events;

  public class CommentReactionAddedV1 : DomainEvent, IChangeIssueNotifications
  {
    protected CommentReactionAddedV1()
    {
    }

    /// <summary>
    /// authorUserId comes before userId and both are Id&lt;User&gt;, so swapping them still
    /// compiles; issueId is the second argument but is assigned last.
    /// </summary>
    public CommentReactionAddedV1(Id<Comment> commentId, Id<Issue> issueId, Id<User> authorUserId, Id<User> userId, ReactionType reactionType)
    {
      this.CommentId = commentId;
      this.AuthorUserId = authorUserId;
      this.UserId = userId;
      this.ReactionType = reactionType;
      this.IssueId = issueId;
    }

    public Id<Comment> CommentId { get; protected set; }

    public Id<User> AuthorUserId { get; protected set; }

    public Id<User> UserId { get; protected set; }

    public Id<Issue> IssueId { get; protected set; }

    public ReactionType ReactionType { get; protected set; }

    /// <summary>
    /// Satisfies IChangeIssueNotifications by returning the stored IssueId.
    /// </summary>
    public Id<Issue> GetIssueId()
    {
      return this.IssueId;
    }
  }
}
