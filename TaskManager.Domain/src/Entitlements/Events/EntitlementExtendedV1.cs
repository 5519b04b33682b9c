/*
 * Older event shape with the same fields as the changed event and no argument constructor; the
 * Obsolete attribute points callers to EntitlementChangedV1.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Entitlements.Events;

[Obsolete("Use EntitlementChangedV1 instead.")]
public class EntitlementExtendedV1: DomainEvent
{
    public Id<UserEntitlements> Id { get; protected init; } = null!;
    public Id<User> UserId { get; protected init; } = null!;
    
    public string Name { get; protected init; }  = null!;
    public DateTime? Expires { get; protected init; }

    public DateTime? GracePeriodExpires { get; protected init; }

    public string? ProductId { get; protected init; }

    protected EntitlementExtendedV1() { }
}
