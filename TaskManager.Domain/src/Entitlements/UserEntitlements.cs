/*
 * Tracks a user's named entitlements, with expiry, grace period, product and unsubscribe data, as
 * an event-sourced aggregate. UpsertEntitlement compares incoming data with the stored entry and
 * applies only the events needed, and RemoveEntitlement applies a removal for known names. The
 * private When handlers update the dictionary. The created event must come first, since it sets
 * the id and user id that every later event carries.
 */
using System.Text.Json.Serialization;
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Common.Types;
using TaskManager.Domain.Entitlements.Events;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Entitlements;

public class UserEntitlements : EventSourcedEntity<UserEntitlements>, IAggregateRoot
{
    /// <summary>
    /// Set by the created event and copied into every entitlement event.
    /// </summary>
    private Id<User> _userId = null!;

    public override Id<UserEntitlements> Id { get; protected set; } = null!;

    /// <summary>
    /// Read-only view over the same dictionary, so lookups here also ignore case.
    /// </summary>
    public IReadOnlyDictionary<string, Entitlement> Entitlements => _entitlements;

    /// <summary>
    /// Names are compared case-insensitively with invariant culture, so Premium and premium are one
    /// entry.
    /// </summary>
    private readonly Dictionary<string, Entitlement> _entitlements
        = new(StringComparer.InvariantCultureIgnoreCase);

    public UserEntitlements(IEnumerable<IEvent> domainEvents, int streamVersion) : base(domainEvents, streamVersion)
    {
    }

    public UserEntitlements(Id<UserEntitlements> id, Id<User> userId)
    {
        Apply(new UserEntitlementsCreatedV1(id, userId));
    }

    private void When(UserEntitlementsCreatedV1 userEntitlementsCreated)
    {
        Id = userEntitlementsCreated.Id;
        _userId = userEntitlementsCreated.UserId;
    }

    /// <summary>
    /// Example: an existing entry expiring on the 1st and an incoming one expiring on the 5th
    /// applies a changed event; if UnsubscribeDetectedAt also differs, an unsubscribe event follows
    /// in the same call. Identical data applies nothing.
    /// </summary>
    public void UpsertEntitlement(Entitlement entitlement)
    {
        Assert.ArgumentNotNull<ArgumentRequired>(entitlement, nameof(entitlement));

        var found = _entitlements.TryGetValue(entitlement.Name, out var existingEntitlement);
        if (!found)
        {
            // A new name records every field in one event and returns, so no change event follows.
            Apply(new EntitlementAddedV1(Id, _userId, entitlement.Name, entitlement.Expires, entitlement.GracePeriodExpires, entitlement.ProductId, entitlement.UnsubscribeDetectedAt));
            return;
        }

        // The non-short-circuit | evaluates all three tests. A null incoming Expires applies a
        // changed event on every call, and a differing ProductId alone applies none.
        if (entitlement.Expires is null | entitlement.Expires != existingEntitlement!.Expires | entitlement.GracePeriodExpires != existingEntitlement.GracePeriodExpires)
        {
            Apply(new EntitlementChangedV1(Id, _userId, entitlement.Name, entitlement.Expires, entitlement.GracePeriodExpires, entitlement.ProductId));
        }

        // Checked apart from the changed event, so either, both or neither may be applied.
        if (existingEntitlement.UnsubscribeDetectedAt != entitlement.UnsubscribeDetectedAt)
        {
            Apply(new EntitlementUnsubscribeChangedV1(Id, _userId, entitlement.Name, entitlement.UnsubscribeDetectedAt));
        }
    }

    private void When(EntitlementAddedV1 entitlementAdded)
    {
        // Dictionary.Add throws on a name already present; UpsertEntitlement applies this event
        // only for names not found.
        _entitlements.Add(entitlementAdded.Name, new Entitlement
        {
            Name = entitlementAdded.Name,
            Expires = entitlementAdded.Expires,
            GracePeriodExpires = entitlementAdded.GracePeriodExpires,
            ProductId = entitlementAdded.ProductId,
            UnsubscribeDetectedAt = entitlementAdded.UnsubscribeDetectedAt
        });
    }

    private void When(EntitlementChangedV1 entitlementChanged)
    {
        // The stored Entitlement is copied with a with expression, so the stored Name keeps its
        // first casing; the indexer throws if the name is absent.
        _entitlements[entitlementChanged.Name] = _entitlements[entitlementChanged.Name] with
        {
            Expires = entitlementChanged.Expires,
            GracePeriodExpires = entitlementChanged.GracePeriodExpires,
            ProductId = entitlementChanged.ProductId
        };
    }

    private void When(EntitlementUnsubscribeChangedV1 unsubscribeChangedV1)
    {
        _entitlements[unsubscribeChangedV1.Name] = _entitlements[unsubscribeChangedV1.Name] with
        {
            UnsubscribeDetectedAt = unsubscribeChangedV1.UnsubscribeDetectedAt
        };
    }

    /// <summary>
    /// Unknown names are ignored, and the event carries the stored name's casing.
    /// </summary>
    public void RemoveEntitlement(string entitlementName)
    {
        var found = _entitlements.TryGetValue(entitlementName, out var existingEntitlement);
        if (found)
        {
            Apply(new EntitlementRemovedV1(Id, _userId, existingEntitlement!.Name));
        }
    }

    private void When(EntitlementRemovedV1 entitlementRemoved)
    {
        _entitlements.Remove(entitlementRemoved.Name);
    }
}
