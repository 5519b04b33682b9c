/*
 * Returns the handlers for an event type given as a Type.
 */
using System;
using System.Collections.Generic;

namespace TaskManager.EventSourcing.Events
{
    public interface ICreateDomainEventHandler
    {
        IEnumerable<IHandleDomainEvent> CreateHandlers(Type @eventType);
    }
}
