using TaskManager.Common;
using TaskManager.Domain.Issues.Comments;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Issues.Events.CommentAdded;

/// <summary>
/// A text comment added to the issue, in the oldest stored shape; it is only read from stored
/// streams and upcast to CommentCreatedV6.
/// </summary>
[Obsolete("Use CommentCreatedV6 instead")]
public class CommentAddedV1 : DomainEvent
{
    public Id<User> AuthorUserId { get; protected set; }
    public Id<Issue> IssueId { get; protected set; }
    public Id<Comment> CommentId { get; protected set; }
    public string Text { get; protected set; }
    public DateTime DateCreated { get; protected set; }

    protected CommentAddedV1() { }
}
