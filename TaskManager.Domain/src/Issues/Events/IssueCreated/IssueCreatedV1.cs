/*
 * Domain event carrying the creator, assignee, issue id, title, state and a Maybe flag of a newly
 * created issue. It implements no interface beyond its DomainEvent base, and its public
 * constructor is marked obsolete in favour of IssueCreatedV3.
 */
using TaskManager.Common;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Issues.Events.IssueCreated;

public class IssueCreatedV1 : DomainEvent
{
    public Id<Users.User> CreatorId { get; protected set; }
    public Id<Users.User> AssigneeId { get; protected set; }
    public Id<Issue> Id { get; protected set; }
    public string Title { get; protected set; }
    public IssueState State { get; protected set; }
    public bool Maybe { get; protected set; }

    protected IssueCreatedV1()
    {
    }

    [Obsolete("Use IssueCreatedV3")]
    public IssueCreatedV1(Id<Users.User> creatorId, Id<Users.User> assigneeId, Id<Issue> id, string title, IssueState state, bool maybe)
    {
        CreatorId = creatorId;
        AssigneeId = assigneeId;
        Title = title;
        State = state;
        Id = id;
        Maybe = maybe;
    }
}
