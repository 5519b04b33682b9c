/*
 * Projects entitlement domain events into UserEntitlementsView entries, one for each pair of user
 * and entitlement name. Each handler builds an EntitlementById from the event's UserId and Name
 * and passes it to the shared writer together with a field-setting lambda and the event. Added and
 * unsubscribe-changed events go through Initialize, changed events through Update, and removed
 * events through Remove. The id is derived the same way in every handler, so all four events for a
 * given user and name address the same view.
 */
using DomainEvents = TaskManager.Domain.Entitlements.Events;
using TaskManager.Application;
using TaskManager.Common;
using TaskManager.Common.ReadModel;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Store;
using TaskManager.Infrastructure.Views;
using TaskManager.ReadModel.UserEntitlements.Views;
using System;
using System.Linq.Expressions;
// ReSharper disable UnusedMember.Global

namespace TaskManager.Infrastructure.DomainEventsObservers
{
    public class UserEntitlementsObserver : UserDomainEventsObserver<UserEntitlementsObserver>
    {
        private readonly MaterializedViewProjectionWriter<UserEntitlementsView> _writer;

        public UserEntitlementsObserver(UserProfile userProfile, MaterializedViewProjectionWriter<UserEntitlementsView> writer) : base(userProfile)
        {
            _writer = writer;
        }

        public void When(DomainEvents.EntitlementAddedV1 entitlementAdded)
        {
            _writer.Initialize(
                new EntitlementById(entitlementAdded.UserId, entitlementAdded.Name),
                (view, e) =>
                {
                    // Stores the same id that the specification looks up, so later Update and
                    // Remove calls built from UserId and Name reach this view.
                    view.ViewId = EntitlementById.BuildViewId(e.UserId, e.Name);
                    view.Name = e.Name;
                    view.Expires = e.Expires;
                    view.GracePeriodExpires = e.GracePeriodExpires;
                    view.ProductId = e.ProductId;
                    view.UnsubscribeDetectedAt = e.UnsubscribeDetectedAt;
                },
                entitlementAdded);
        }

        public void When(DomainEvents.EntitlementChangedV1 entitlementChanged)
        {
            _writer.Update(
                new EntitlementById(entitlementChanged.UserId, entitlementChanged.Name),
                (view, @event) =>
                {
                    // Only the two expiry dates and ProductId are set here; this lambda does not
                    // touch Name or UnsubscribeDetectedAt.
                    view.Expires = @event.Expires;
                    view.GracePeriodExpires = @event.GracePeriodExpires;
                    view.ProductId = @event.ProductId;
                },
                entitlementChanged);
        }

        public void When(DomainEvents.EntitlementUnsubscribeChangedV1 unsubscribeChanged)
        {
            // Goes through Initialize like the added handler, but its lambda sets only
            // UnsubscribeDetectedAt. The id is built the same way as everywhere else in this file.
            _writer.Initialize(
                new EntitlementById(unsubscribeChanged.UserId, unsubscribeChanged.Name),
                (view, e) => { view.UnsubscribeDetectedAt = e.UnsubscribeDetectedAt; },
                unsubscribeChanged);
        }

        public void When(DomainEvents.EntitlementRemovedV1 entitlementRemoved)
        {
            _writer.Remove(
                new EntitlementById(entitlementRemoved.UserId, entitlementRemoved.Name),
                entitlementRemoved);
        }

        private class EntitlementById : ViewByIdSpecification<UserEntitlementsView>
        {
            public EntitlementById(Id<User> userId, string name) : base(BuildViewId(userId, name))
            {
            }

            public static ViewId BuildViewId(Id<User> userId, string name)
            {
                // Joins the user id's string form and the lowercased name with a colon. The names
                // Premium and PREMIUM both give an id ending in ":premium", so they address the
                // same view. A null name throws at ToLower.
                return new ViewId($"{userId}:{name.ToLower()}");
            }
        }
    }
}
