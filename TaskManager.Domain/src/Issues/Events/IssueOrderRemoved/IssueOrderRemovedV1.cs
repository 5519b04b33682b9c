/*
 * Event data naming a list by ID and by name, a collaborator, and the issue whose order entry is
 * removed. The public constructor stores all four values exactly as given, with no null checks.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Issues.Events.IssueOrderRemoved;

public class IssueOrderRemovedV1 : DomainEvent
{
    public Id<IssuesList> Id { get; protected set; } = null!;

    public Id<User> CollaboratorUserId { get; protected set; } = null!;

    public string ListName { get; protected set; } = null!;

    public Id<Issue> IssueId { get; protected set; } = null!;
    
    /// <summary>
    /// Leaves all four reference properties null, despite their null! initializers, until something
    /// else sets them.
    /// </summary>
    protected IssueOrderRemovedV1() { }

    public IssueOrderRemovedV1(Id<IssuesList> id, Id<User> collaboratorUserId, string listName, Id<Issue> issueId)
    {
        Id = id;
        CollaboratorUserId = collaboratorUserId;
        ListName = listName;
        IssueId = issueId;
    }
}
