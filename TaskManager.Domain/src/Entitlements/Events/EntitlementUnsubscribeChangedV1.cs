/*
 * Event recorded when the unsubscribe detection time of a known entitlement differs from the
 * stored one. Its handler replaces only UnsubscribeDetectedAt, and a null time sets the stored
 * value back to null.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Entitlements.Events;

public class EntitlementUnsubscribeChangedV1: DomainEvent
{
    public Id<UserEntitlements> Id { get; protected init; } = null!;
    public Id<User> UserId { get; protected init; } = null!;
    public string Name { get; protected init; } = null!;
    public DateTime? UnsubscribeDetectedAt { get; protected init; }

    protected EntitlementUnsubscribeChangedV1() { }

    public EntitlementUnsubscribeChangedV1(Id<UserEntitlements> id, Id<User> userId, string name, DateTime? unsubscribeDetectedAt)
    {
        Id = id;
        UserId = userId;
        Name = name;
        UnsubscribeDetectedAt = unsubscribeDetectedAt;
    }
}
