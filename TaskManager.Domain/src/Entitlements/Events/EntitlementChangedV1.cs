/*
 * Event recorded when a known entitlement's expiry or grace period is replaced. Its handler
 * overwrites Expires, GracePeriodExpires and ProductId on the stored entry, and keeps its name and
 * unsubscribe time. It carries no unsubscribe time, since that has its own event.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Entitlements.Events;

public class EntitlementChangedV1: DomainEvent
{
    public Id<UserEntitlements> Id { get; protected init; } = null!;
    public Id<User> UserId { get; protected init; } = null!;
    
    public string Name { get; protected init; }  = null!;
    public DateTime? Expires { get; protected init; }

    public DateTime? GracePeriodExpires { get; protected init; }
    public string? ProductId { get; protected init; }

    protected EntitlementChangedV1() { }

    /// <summary>
    /// Sets the values through the other constructor, then passes the given event to the base
    /// CloneCommonProperties.
    /// </summary>
    public EntitlementChangedV1(Id<UserEntitlements> id, Id<User> userId, string name, DateTime? expires, DateTime? gracePeriodExpires, string? productId, IDomainEvent domainEvent)
        : this(id, userId, name, expires, gracePeriodExpires, productId)
    {
        CloneCommonProperties(domainEvent);
    }

    public EntitlementChangedV1(Id<UserEntitlements> id, Id<User> userId, string name, DateTime? expires, DateTime? gracePeriodExpires, string? productId)
    {
        Id = id;
        UserId = userId;
        Name = name;
        Expires = expires;
        GracePeriodExpires = gracePeriodExpires;
        ProductId = productId;
    }
}
