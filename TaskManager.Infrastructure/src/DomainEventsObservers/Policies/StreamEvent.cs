/*
 * Pairs a domain event with its stream identity, event id and time.
 */
using TaskManager.EventSourcing;

namespace TaskManager.Infrastructure.DomainEventsObservers.Policies;

public record struct StreamEvent(
    string StreamId,
    string StreamName,
    Type StreamType,
    long EventId,
    DateTime OccurredAt,
    IEvent Data);
