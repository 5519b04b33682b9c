/*
 * Event raised by FinalizeManagementModeChange once the pending mode matches NewManagementMode.
 * Its handler makes that mode current and clears both pending fields, so a new change request is
 * allowed.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.IssuesManagementModes.Events;

public class IssuesManagementModeChangedV1 : DomainEvent, IInitializeStream
{
    public Id<IssuesManagementMode> Id { get; protected set; }
    
    public Id<User> UserId { get; protected set; }
    
    public ManagementMode NewManagementMode { get; protected set; }
    
    protected IssuesManagementModeChangedV1()
    {
    }
    
    public IssuesManagementModeChangedV1(Id<IssuesManagementMode> id, Id<User> userId, ManagementMode newManagementMode)
    {
        Id = id;
        UserId = userId;
        NewManagementMode = newManagementMode;
    }
}
