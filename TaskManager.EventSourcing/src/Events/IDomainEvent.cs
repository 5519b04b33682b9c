/*
 * Adds the time an event occurred to the event id and correlation id.
 */
using System;

namespace TaskManager.EventSourcing.Events
{
    public interface IDomainEvent : IEvent
    {
        DateTime OccuredAt { get; }
    }
}
