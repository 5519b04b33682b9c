using System.Collections.Generic;

namespace TaskManager.EventSourcing
{
    /// <summary>
    /// Entity with versions before and after its pending mutating events.
    /// </summary>
    public interface IEventSourcedEntity
    {
        int MutatedVersion { get; }

        int UnmutatedVersion { get; }

        IEnumerable<IEvent> MutatingEvents { get; }
    }
}
