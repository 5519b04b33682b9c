/*
 * Domain event for a created issue that holds the same data as IssueCreatedV1 without the Maybe
 * flag. Both public constructors are marked obsolete. The one taking a source event first fills
 * the fields through the other constructor, then passes that event to the inherited
 * CloneCommonProperties.
 */
using TaskManager.Common;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Issues.Events.IssueCreated;

public class IssueCreatedV2 : DomainEvent
{
    public Id<Users.User> CreatorId { get; protected set; }
    public Id<Users.User> AssigneeId { get; protected set; }
    public Id<Issue> Id { get; protected set; }
    public string Title { get; protected set; }
    public IssueState State { get; protected set; }

    /// <summary>
    /// Leaves every property at its default; since it is protected, only derived types or
    /// reflection can call it.
    /// </summary>
    protected IssueCreatedV2()
    {
    }

    [Obsolete("Use IssueCreatedV3")]
    public IssueCreatedV2(Id<Users.User> creatorId, Id<Users.User> assigneeId, Id<Issue> id, string title, IssueState state)
    {
        CreatorId = creatorId;
        AssigneeId = assigneeId;
        Title = title;
        State = state;
        Id = id;
    }

    [Obsolete("Use IssueCreatedV3")]
    public IssueCreatedV2(Id<Users.User> creatorId, Id<Users.User> assigneeId, Id<Issue> id, string title, IssueState state,
        IDomainEvent sourceEvent)
        : this(creatorId, assigneeId, id, title, state)
    {
        // Runs only after the chained constructor has set every field.
        CloneCommonProperties(sourceEvent);
    }
}
