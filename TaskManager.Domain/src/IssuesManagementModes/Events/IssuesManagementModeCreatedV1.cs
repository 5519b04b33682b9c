/*
 * Creation event carrying ids but no mode. IssuesManagementMode raises the V2 form instead, and
 * this one has only a protected constructor.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.IssuesManagementModes.Events;

public class IssuesManagementModeCreatedV1 : DomainEvent, IInitializeStream
{
    public Id<IssuesManagementMode> Id { get; protected set; }
    
    public Id<User> UserId { get; protected set; }
    
    protected IssuesManagementModeCreatedV1()
    {
    }
}
