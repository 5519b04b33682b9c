/*
 * Checks EventsUpcastingService through an upcaster that replaces each Split with 40 Part events
 * and leaves any other event as it is by returning null. New events take their ids from the
 * generator, which the test shows counts on from the replaced event's id within that event's
 * version.
 */
using System.Collections.Generic;
using System.Linq;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;
using Xunit;

namespace TaskManager.Tests.EventSourcing;

public class EventsUpcastingServiceTests
{
    public class Kept : DomainEvent
    {
        public Kept(long id) => EventId = id;
    }

    public class Split : DomainEvent
    {
        public Split(long id) => EventId = id;
    }

    public class Part : DomainEvent
    {
        public Part(long id) => EventId = id;
    }

    private class SplittingUpcaster : EventsUpcastingService<IEventSourcedEntity>
    {
        protected override IReadOnlyCollection<IEvent> Upcast(IEvent @event, IGenerateNextEventId eventIdGenerator) =>
            @event is Split
                ? Enumerable.Range(0, 40).Select(_ => (IEvent)new Part(eventIdGenerator.GetNextId(@event))).ToList()
                : null;
    }

    /// <summary>
    /// The version sits in the upper 32 bits of an event id, so this is the first id of version 2.
    /// </summary>
    private const long Version2 = 2L << 32;

    [Fact]
    public void Events_AreUpcastPerVersion_AndNewEventsGetIdsOfTheirVersion()
    {
        var result = new SplittingUpcaster().Upcast([new Kept((1L << 32) + 1), new Kept(Version2 + 1), new Split(Version2 + 2)]);

        // Two Kept events stay and the one Split becomes 40 Parts: 2 + 40 = 42.
        Assert.Equal(42, result.Count);
        Assert.IsType<Kept>(result.ElementAt(1));
        Assert.All(result.Skip(2), x => Assert.Equal(2, x.EventId >> 32));
        // The Split had Version2 + 2, so the first Part gets Version2 + 3, and every Part stays in
        // version 2.
        Assert.Equal(Version2 + 3, result.ElementAt(2).EventId);
    }
}
