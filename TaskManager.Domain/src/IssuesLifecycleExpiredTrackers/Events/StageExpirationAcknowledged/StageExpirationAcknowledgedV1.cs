/*
 * Retired tracker event naming an acknowledged lifecycle stage, plus tracker and owner ids. Its
 * only constructor is protected, and IssuesLifecycleExpiredTracker handles it with an empty When,
 * so replaying it sets nothing.
 */
using TaskManager.Common;
using TaskManager.Domain.IssueLifecycles;
using TaskManager.Domain.IssuesLifecycleExpiredTrackers;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.IssuesLifecycleExpiredTrackers.Events.StageExpirationAcknowledged;

[Obsolete("Left for backward compatibility")]
public class StageExpirationAcknowledgedV1 : DomainEvent
{
    public Id<IssuesLifecycleExpiredTracker> Id { get; protected set; }
    
    public Id<User> OwnerId { get; protected set; }
    
    public IssueLifecycleStage Stage { get; protected set; }

    protected StageExpirationAcknowledgedV1()
    {
    }
}
