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

        void Revert(IEnumerable<IEvent> domainEvents);

        void AcceptChanges(IStateChangeDescriptor changeDescriptor);
    }
}
