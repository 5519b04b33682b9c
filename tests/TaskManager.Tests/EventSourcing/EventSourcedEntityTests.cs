/*
 * Checks EventSourcedEntity through Note, whose state changes only in a private When(Renamed) that
 * the base class finds and calls. Restoring from a stream replays events without recording them,
 * while new events are recorded as mutating and put the mutated version one above the stream
 * version. Restoring fails for an event type with no handler and for an empty stream.
 */
using System.Collections.Generic;
using System.Linq;
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;
using Xunit;
using Assert = Xunit.Assert;

namespace TaskManager.Tests.EventSourcing;

public class EventSourcedEntityTests
{
    public class Renamed(string name) : DomainEvent
    {
        public string Name { get; } = name;
    }

    public class Unhandled : DomainEvent;

    public class Note : EventSourcedEntity<Note>
    {
        public Note(string name)
        {
            Id = new Id<Note>("n1");
            Apply(new Renamed(name));
        }

        public Note(IEnumerable<IEvent> events, int streamVersion) : base(events, streamVersion)
        {
        }

        public override Id<Note> Id { get; protected set; }

        public string Name { get; private set; }

        public void Rename(string name) => Apply(new Renamed(name));

        private void When(Renamed renamed) => Name = renamed.Name;
    }

    [Fact]
    public void AppliedEvents_ChangeStateThroughPrivateHandlers_AndAreVersionedOneAboveTheStream()
    {
        // The stream version 4 is taken as given, not counted from the two replayed events.
        var restored = new Note([new Renamed("a"), new Renamed("b")], 4);

        restored.Rename("c");

        Assert.Equal("c", restored.Name);
        // Rename adds one event on top of version 4, giving a mutated version of 5; only "c"
        // counts as mutating, as a and b were replays.
        Assert.Equal(4, restored.UnmutatedVersion);
        Assert.Equal(5, restored.MutatedVersion);
        Assert.Equal(["c"], restored.MutatingEvents.Cast<Renamed>().Select(x => x.Name));

        var created = new Note("x");
        // A new entity starts at version 0, and the Renamed applied by its constructor moves it to
        // 1.
        Assert.Equal((0, 1), (created.UnmutatedVersion, created.MutatedVersion));
        Assert.True(created.HasAnyMutatingEvents);
    }

    [Fact]
    public void Restoring_AnEventWithoutHandlerOrAnEmptyStream_Fails()
    {
        Assert.Throws<UnknownEvent>(() => new Note([new Renamed("a"), new Unhandled()], 2));
        Assert.Throws<ArgumentRequired>(() => new Note([], 0));
    }
}
