/*
 * Merges several loaded streams into one event list, keeping the order of the streams. Each stream
 * is upcast on its own when an upcaster is given and passed through raw when it is null; for
 * example, streams of 2 and 3 events give 5 events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TaskManager.EventSourcing;

namespace TaskManager.Infrastructure.Repositories;

public static class EventsStreamExtensions
{
    public static IReadOnlyCollection<IEvent> FlattenEvents(
        this IReadOnlyCollection<(int streamVersion, IReadOnlyCollection<IEvent> events, Type type)> eventsStreams,
        IUpcastEvents upcastEvents)
    {
        return eventsStreams.SelectMany(x => upcastEvents != null ? upcastEvents.Upcast(x.events) : x.events)
                    .ToList();
    }
}
