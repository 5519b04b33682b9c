/*
 * Base mapper for locally stored streams: each stream uses the shared events_streams and events
 * tables, is scoped by the user events stream scope, and takes its name from the pluralized entity
 * type name.
 */
using TaskManager.Common;
using TaskManager.Common.Extensions.String;
using TaskManager.EventSourcing.Store;
using TaskManager.Infrastructure.Events;

namespace TaskManager.Local.Api.Infrastructure.EventsSourcing.Mappers;

public class DefaultLocalEventStreamMapper<TStream> : EventStreamMapper<TStream> where TStream : IEntity<TStream>
{
    public DefaultLocalEventStreamMapper()
    {
        WithStreamTable("events_streams");
        WithEventsTable("events");
        IsScoped<IUserEventsStreamScope>();
        string streamName = typeof(TStream).Name.Pluralize();
        HasName(streamName);
    }
}
