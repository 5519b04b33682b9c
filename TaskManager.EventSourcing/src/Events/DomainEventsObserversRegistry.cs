/*
 * Fans events out to every registered observer: each observer receives the whole sequence and then
 * its ApplyBatch before the next observer starts. Revert does the same in descending EventId
 * order, and AcceptChanges forwards to each observer without using the descriptor.
 */
using System.Collections.Generic;
using System.Linq;

namespace TaskManager.EventSourcing.Events
{
    public class DomainEventsObserversRegistry : IDomainEventsObserversRegistry
    {
        private readonly IEnumerable<IObserveDomainEvent> _observers;

        public DomainEventsObserversRegistry(IEnumerable<IObserveDomainEvent> observers)
        {
            _observers = observers;
        }

        public void Apply(IEnumerable<IEvent> domainEvents, EventOrigin origin)
        {
            foreach (var domainEventsObserver in _observers)
            {
                // The sequence is enumerated once per observer, so a lazy one is re-evaluated each
                // time.
                foreach (var domainEvent in domainEvents)
                {
                    domainEventsObserver.Apply(domainEvent, origin);
                }

                domainEventsObserver.ApplyBatch();
            }
        }

        public void Revert(IEnumerable<IEvent> domainEvents)
        {
            if (domainEvents == null)
            {
                return;
            }

            // Example: ids 3, 1, 2 are rolled back as 3, 2, 1; the list is built once and shared
            // by all observers.
            var reversedEvents = domainEvents.OrderByDescending(x => x.EventId).ToList();

            foreach (var domainEventsObserver in _observers)
            {
                // The foreach cast throws for any event that does not implement IDomainEvent.
                foreach (IDomainEvent domainEvent in reversedEvents)
                {
                    domainEventsObserver.Rollback(domainEvent);
                }

                domainEventsObserver.ApplyBatch();
            }
        }

        public void AcceptChanges(IStateChangeDescriptor changeDescriptor)
        {
            foreach (var domainEventsObserver in _observers)
            {
                domainEventsObserver.AcceptChanges();
            }
        }

        public void Dispose()
        {
        }
    }
}
