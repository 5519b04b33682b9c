/*
 * Event recorded when an entitlement is removed. It names the entry only by its name, and its
 * handler removes that key from the case-insensitive dictionary.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Entitlements.Events;

public class EntitlementRemovedV1: DomainEvent
{
    public Id<UserEntitlements> Id { get; protected init; } = null!;
    public Id<User> UserId { get; protected init; } = null!;
    public string Name { get; protected init; } = null!;
    public EntitlementRemovedV1() { }

    public EntitlementRemovedV1(Id<UserEntitlements> id, Id<User> userId, string name)
    {
        Id = id;
        UserId = userId;
        Name = name;
    }
}
