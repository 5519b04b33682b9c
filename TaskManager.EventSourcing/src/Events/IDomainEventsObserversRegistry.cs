using System;
using System.Collections.Generic;

namespace TaskManager.EventSourcing.Events
{
    /// <summary>
    /// Routes events to observers; Revert walks them newest first.
    /// </summary>
    public interface IDomainEventsObserversRegistry : IDisposable
    {
        void Apply(IEnumerable<IEvent> domainEvents, EventOrigin origin);

        /// <summary>
        /// Events of a command executed here, so their origin is local.
        /// </summary>
        void Apply(IEnumerable<IEvent> domainEvents) => Apply(domainEvents, EventOrigin.Local);

        void Revert(IEnumerable<IEvent> domainEvents);

        void AcceptChanges(IStateChangeDescriptor changeDescriptor);
    }
}
