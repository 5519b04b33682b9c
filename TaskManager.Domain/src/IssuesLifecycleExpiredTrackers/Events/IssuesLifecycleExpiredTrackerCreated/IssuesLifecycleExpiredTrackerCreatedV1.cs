/*
 * Retired event for a tracker stream that carries tracker and owner ids. Its only constructor is
 * protected, so instances come from derived types or reflection, and the tracker's handler for it
 * is empty.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.IssuesLifecycleExpiredTrackers.Events.IssuesLifecycleExpiredTrackerCreated;

[Obsolete("Left for backward compatibility")]
public class IssuesLifecycleExpiredTrackerCreatedV1 : DomainEvent, IInitializeStream
{
    public Id<IssuesLifecycleExpiredTracker> Id { get; protected set; }
    
    public Id<User> OwnerId { get; protected set; }

    protected IssuesLifecycleExpiredTrackerCreatedV1()
    {
    }
}
