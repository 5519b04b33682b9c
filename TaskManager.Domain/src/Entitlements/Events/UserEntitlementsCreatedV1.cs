/*
 * First event of a UserEntitlements stream, marked with IInitializeStream; its handler sets the
 * aggregate id and the user id that later entitlement events copy.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Entitlements.Events;

public class UserEntitlementsCreatedV1 : DomainEvent, IInitializeStream
{
    public Id<UserEntitlements> Id { get; protected init; } = null!;
    public Id<User> UserId { get; protected init; } = null!;
    
    protected UserEntitlementsCreatedV1() { }

    public UserEntitlementsCreatedV1(Id<UserEntitlements> id, Id<User> userId)
    {
        Id = id;
        UserId = userId;
    }
}
