/*
 * Current issue-created event. It adds RequesterId and an optional DuplicatedFromIssueId to the
 * creator, assignee, id, title and state. It implements IInitializeStream, IIssueEvent,
 * IChangeRemoteIssueListAssignation and IChangeIssueNotifications. Both extended constructors
 * chain to the six-argument one, so the shared fields are set before their extra step runs.
 */
using TaskManager.Common;
using TaskManager.Domain.IssueListsAssignations.Events;
using TaskManager.Domain.IssueNotifications;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Issues.Events.IssueCreated;

public class IssueCreatedV3 : DomainEvent, IInitializeStream, IIssueEvent,
    IChangeRemoteIssueListAssignation, IChangeIssueNotifications
{
    public Id<Users.User> CreatorId { get; protected set; }
    public Id<Users.User> RequesterId { get; protected set; }
    public Id<Users.User> AssigneeId { get; protected set; }
    public Id<Issue> Id { get; protected set; }
    public string Title { get; protected set; }
    public IssueState State { get; protected set; }
    /// <summary>
    /// Stays null unless the constructor taking duplicatedFromIssueId is used. No constructor both
    /// sets this and takes a source event.
    /// </summary>
    public Id<Issue>? DuplicatedFromIssueId { get; protected set; }

    protected IssueCreatedV3()
    {
    }

    public IssueCreatedV3(Id<Users.User> creatorId, Id<Users.User> requesterId, Id<Users.User> assigneeId, Id<Issue> id,
        string title, IssueState state)
    {
        CreatorId = creatorId;
        RequesterId = requesterId;
        AssigneeId = assigneeId;
        Title = title;
        State = state;
        Id = id;
    }

    public IssueCreatedV3(Id<Users.User> creatorId, Id<Users.User> requesterId, Id<Users.User> assigneeId, Id<Issue> id,
        string title, IssueState state, Id<Issue> duplicatedFromIssueId)
        : this(creatorId, requesterId, assigneeId, id, title, state)
    {
        DuplicatedFromIssueId = duplicatedFromIssueId;
    }

    public IssueCreatedV3(Id<Users.User> creatorId, Id<Users.User> requesterId, Id<Users.User> assigneeId, Id<Issue> id,
        string title, IssueState state,
        IDomainEvent sourceEvent)
        : this(creatorId, requesterId, assigneeId, id, title, state)
    {
        CloneCommonProperties(sourceEvent);
    }

    /// <summary>
    /// Returns Id, the new issue's own id, never DuplicatedFromIssueId.
    /// </summary>
    public Id<Issue> GetIssueId() => Id;
}
