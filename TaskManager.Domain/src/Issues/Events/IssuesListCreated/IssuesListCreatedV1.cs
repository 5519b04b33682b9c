using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Issues.Events.IssuesListCreated;

/// <summary>
/// Older list-creation event. Unlike IssuesOrderListCreatedV2 it is not marked as
/// stream-initializing, and its owner property is named OwnerId.
/// </summary>
public class IssuesListCreatedV1 : DomainEvent
{
    public Id<IssuesList> Id { get; protected set; } = null!;
    
    public Id<User> OwnerId { get; protected set; } = null!;

    public string Name { get; protected set; } = null!;

    protected IssuesListCreatedV1() { }

    /// <summary>
    /// Creates the event.
    /// </summary>
    /// <param name="id">ID of the list that is to be created</param>
    /// <param name="ownerId">ID of the user that will own the list</param>
    /// <param name="name">Name of the list to be created</param>
    public IssuesListCreatedV1(Id<IssuesList> id, Id<User> ownerId, string name)
    {
        Id = id;
        OwnerId = ownerId;
        Name = name;
    }
}
