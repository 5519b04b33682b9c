using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Issues.Events.IssuesOrderListCreated;

/// <summary>
/// Event that starts a list's stream. It is marked as stream-initializing, so it is expected to be
/// the first event for that list.
/// </summary>
public class IssuesOrderListCreatedV2 : DomainEvent, IInitializeStream
{
    public Id<User> OwnerUserId { get; protected set; } = null!;

    public Id<IssuesList> Id { get; protected set; } = null!;

    public string Name { get; protected set; } = null!;

    /// <summary>
    /// Parameterless constructor for deserialization; the null-forgiving defaults are filled in
    /// when stored events are read back.
    /// </summary>
    protected IssuesOrderListCreatedV2() { }

    /// <summary>
    /// Creates the event.
    /// </summary>
    /// <param name="id">ID of the list that is to be created</param>
    /// <param name="ownerUserId">ID of the user that will own the list</param>
    /// <param name="name">Name of the list to be created</param>
    public IssuesOrderListCreatedV2(Id<IssuesList> id, Id<User> ownerUserId, string name)
    {
        OwnerUserId = ownerUserId;
        Id = id;
        Name = name;
    }

    /// <summary>
    /// Builds the event from another event and copies its common properties, so it carries over
    /// that event's shared metadata.
    /// </summary>
    public IssuesOrderListCreatedV2(Id<IssuesList> id, Id<User> ownerUserId, string name, IDomainEvent @event): this(id, ownerUserId, name)
    {
        CloneCommonProperties(@event);
    }

}
