using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Issues.Events.IssuesOrderListCreated;

/// <summary>
/// Has no list id; the list is identified only by user and name.
/// </summary>
public class IssuesOrderListCreatedV1 : DomainEvent
{
    public Id<User> UserId { get; protected set; }

    public string Name { get; protected set; }

    /// <summary>
    /// Used when rebuilding the event from stored history.
    /// </summary>
    protected IssuesOrderListCreatedV1()
    {
    }

    /// <summary>
    /// Creates a new <see cref="IssuesOrderListCreatedV1"/> instance.
    /// </summary>
    /// <param name="userId">The ID of the user creating the list.</param>
    /// <param name="name">The name of the list.</param>
    [Obsolete("Use IssuesOrderListCreatedV2 instead")]
    public IssuesOrderListCreatedV1(Id<User> userId, string name)
    {
        // The constructor is marked obsolete, but the parameterless one still lets stored history
        // be read.
        UserId = userId;
        Name = name;
    }
}
