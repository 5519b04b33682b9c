/*
 * Checks that DomainEventsObserversRegistry calls the observer's When or Revert overload matching
 * each event's type, calls ApplyBatch once after each Apply and each Revert, and reverts a list
 * newest first. Recorder has no When(Closed), and the log shows such an event is passed over on
 * apply without error.
 */
using System.Collections.Generic;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;
using Xunit;

namespace TaskManager.Tests.EventSourcing;

public class DomainEventsObserversRegistryTests
{
    public class Opened : DomainEvent
    {
        public Opened(long id) => EventId = id;
    }

    public class Closed : DomainEvent
    {
        public Closed(long id) => EventId = id;
    }

    public class Recorder : DomainEventsObserver<Recorder>
    {
        public List<string> Log { get; } = [];

        public void When(Opened e) => Log.Add("opened " + e.EventId);

        public void Revert(Opened e) => Log.Add("reverted opened " + e.EventId);

        public void Revert(Closed e) => Log.Add("reverted closed " + e.EventId);

        public override void ApplyBatch() => Log.Add("batch");
    }

    [Fact]
    public void Events_ReachTheObserverHandlerOfTheirType_AndAreRevertedNewestFirst()
    {
        var observer = new Recorder();
        var registry = new DomainEventsObserversRegistry([observer]);

        registry.Apply([new Opened(1), new Closed(2)], EventOrigin.Local);
        registry.Revert([new Opened(1), new Closed(2)]);

        // Apply logs only "opened 1" (no handler for Closed) and then "batch"; Revert walks
        // backwards, Closed 2 before Opened 1, then "batch".
        Assert.Equal(["opened 1", "batch", "reverted closed 2", "reverted opened 1", "batch"], observer.Log);
    }
}
