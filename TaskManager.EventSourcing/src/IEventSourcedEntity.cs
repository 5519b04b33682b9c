using System.Collections.Generic;
using TaskManager.Common;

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

    /// <summary>
    /// Entity whose stream is keyed by its typed id.
    /// </summary>
    public interface IEventSourcedEntity<T> : IEventSourcedEntity, IEntity<T>
    {
        Id<T> Id { get; }
    }
}
