/*
 * Replaces each stored EntitlementExtendedV1 event with an EntitlementChangedV1 event when
 * entitlement history is read back; all other events yield null.
 */
using TaskManager.Domain.Entitlements;
using TaskManager.Domain.Entitlements.Events;
using TaskManager.EventSourcing;

namespace TaskManager.Infrastructure.DomainEventsUpcasting;

public class UserEntitlementsUpcastingService : EventsUpcastingService<UserEntitlements>
{
    protected override IReadOnlyCollection<IEvent> Upcast(IEvent @event, IGenerateNextEventId eventIdGenerator)
    {
        return @event switch
        {
            EntitlementExtendedV1 entitlementExtendedV1 => Upcast(entitlementExtendedV1),
            _ => null
        };
    }

    /// <summary>
    /// A one-for-one rename: the id, user id, name, both expiry times and product id are copied
    /// unchanged, and the source event goes in as the last argument.
    /// </summary>
    private IReadOnlyCollection<IEvent> Upcast(EntitlementExtendedV1 entitlementExtendedV1)
    {
        return
        [
            new EntitlementChangedV1(
                entitlementExtendedV1.Id, 
                entitlementExtendedV1.UserId, 
                entitlementExtendedV1.Name, 
                entitlementExtendedV1.Expires, 
                entitlementExtendedV1.GracePeriodExpires, 
                entitlementExtendedV1.ProductId,
                entitlementExtendedV1)
        ];
    }
}
