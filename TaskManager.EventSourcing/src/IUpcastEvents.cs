using System.Collections.Generic;

namespace TaskManager.EventSourcing
{
    /// <summary>
    /// Converts stored events to their current shape, either as they are or for a given version.
    /// </summary>
    public interface IUpcastEvents
    {
        IReadOnlyCollection<IEvent> Upcast(IReadOnlyCollection<IEvent> events);

        IReadOnlyCollection<IEvent> Upcast(IReadOnlyCollection<IEvent> events, int version);
    }

    /// <summary>
    /// Upcaster for the events of one entity type.
    /// </summary>
    public interface IUpcastEvents<TEntity> : IUpcastEvents
    {
    }
}
