/*
 * Returns the events stream for an entity type given as a Type.
 */
using System;

namespace TaskManager.EventSourcing
{
    public interface ICreateEventsStream
    {
        IEventsStream Create(Type entityType);
    }
}
