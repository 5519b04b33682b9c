/*
 * Event raised by IssuesManagementMode.InitializeManagementModeChange once no change is pending
 * and the requested mode differs from the current one. Its handler marks a change pending and
 * keeps RequestedManagementMode until FinalizeManagementModeChange.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.IssuesManagementModes.Events;

public class IssuesManagementModeChangeRequestedV1 : DomainEvent, IInitializeStream
{
    public Id<IssuesManagementMode> Id { get; protected set; }
    
    public Id<User> UserId { get; protected set; }
    
    public ManagementMode RequestedManagementMode { get; protected set; }

    protected IssuesManagementModeChangeRequestedV1()
    {
    }
    
    public IssuesManagementModeChangeRequestedV1(Id<IssuesManagementMode> id, Id<User> userId, ManagementMode requestedManagementMode)
    {
        Id = id;
        UserId = userId;
        RequestedManagementMode = requestedManagementMode;
    }
}
