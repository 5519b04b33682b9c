/*
 * Creation event for a user's issues management mode that, unlike V1, carries the starting Mode.
 * The aggregate constructor raises it, and its handler sets Id, UserId and CurrentManagementMode.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.IssuesManagementModes.Events;

public class IssuesManagementModeCreatedV2 : DomainEvent, IInitializeStream
{
    public Id<IssuesManagementMode> Id { get; protected set; }
    
    public Id<User> UserId { get; protected set; }
    
    public ManagementMode Mode { get; protected set; }

    protected IssuesManagementModeCreatedV2()
    {
    }
    
    public IssuesManagementModeCreatedV2(Id<IssuesManagementMode> id, Id<User> userId, ManagementMode mode)
    {
        Id = id;
        UserId = userId;
        Mode = mode;
    }
    
    /// <summary>
    /// Sets the three properties through the other constructor first, then passes the given event
    /// to CloneCommonProperties.
    /// </summary>
    public IssuesManagementModeCreatedV2(Id<IssuesManagementMode> id, Id<User> userId, ManagementMode mode, DomainEvent @event) : this(id, userId, mode)
    {
        CloneCommonProperties(@event);
    }
}
