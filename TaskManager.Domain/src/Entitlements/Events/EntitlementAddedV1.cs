/*
 * Event recorded when UserEntitlements first meets an entitlement name, carrying a full snapshot
 * of it: name, expiry, grace period expiry, product id and unsubscribe detection time. Its handler
 * builds the stored entry from these fields alone.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Entitlements.Events;

public class EntitlementAddedV1: DomainEvent
{
    public Id<UserEntitlements> Id { get; protected init; } = null!;
    public Id<User> UserId { get; protected init; } = null!;
    public string Name { get; protected init; } = null!;
    public DateTime? Expires { get; protected init; }
    public DateTime? GracePeriodExpires { get; protected init; }
    public string? ProductId { get; protected init; }
    public DateTime? UnsubscribeDetectedAt { get; protected init; }
    /// <summary>
    /// Leaves every property at its default; otherwise they can be set only through the argument
    /// constructor or the protected init accessors.
    /// </summary>
    public EntitlementAddedV1() { }

    public EntitlementAddedV1(Id<UserEntitlements> id, Id<User> userId, string name, DateTime? expires, DateTime? gracePeriodExpires, string? productId, DateTime? unsubscribeDetectedAt)
    {
        Id = id;
        UserId = userId;
        Name = name;
        Expires = expires;
        GracePeriodExpires = gracePeriodExpires;
        ProductId = productId;
        UnsubscribeDetectedAt = unsubscribeDetectedAt;
    }
}
