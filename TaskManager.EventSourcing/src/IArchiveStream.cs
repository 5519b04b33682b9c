/*
 * An event that names a stream by its id and carries a version number.
 */
using System;
using TaskManager.EventSourcing.Events;

namespace TaskManager.EventSourcing
{
    public interface IArchiveStream : IEvent
    {
        string StreamId { get; }

        int Version { get; }
    }
}
