/*
 * Returns the event upcaster for an entity type given as a Type.
 */
using System;

namespace TaskManager.EventSourcing
{
    public interface ICreateEventsUpcaster
    {
        IUpcastEvents Create(Type entityType);
    }
}
