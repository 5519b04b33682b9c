/*
 * Policy observer that reacts only to locally raised events. Propagated events are dropped before
 * the base observer sees them, and events of any other origin go through the base handling
 * unchanged.
 */
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;
using TaskManager.Application;
using TaskManager.Infrastructure.Views;

namespace TaskManager.Infrastructure.DomainEventsObservers.Policies;

public class LocalChangesBasedPolicyEventsObserver<TObserver> : PolicyEventsObserver<TObserver>
    where TObserver : IObserveDomainEvent
{
    public LocalChangesBasedPolicyEventsObserver(UserProfile userProfile, IViewRepositoryOptions viewRepositoryOptions)
        : base(userProfile, viewRepositoryOptions) { }

    public override void Apply(IEvent @event, EventOrigin origin)
    {
        // Local events observers only handle spontaneous events
        if (origin == EventOrigin.Propagated) return;

        base.Apply(@event, origin);
    }
}
