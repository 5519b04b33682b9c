/*
 * Persists domain events to SQL Server through stored procedures and serves them back one at a
 * time. EnqueueAsync serializes an event and stores it with its registered type name and the
 * current user id. PeekAsync reads the next stored row and rebuilds the event, and DequeueAsync
 * removes a row by id. Enqueueing joins the supplied transaction when one exists, while peeking
 * and dequeueing always use the plain connection. The registry converts between event classes and
 * stored type names in both directions.
 */
using Dapper;
using System;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Queue;
using TaskManager.Infrastructure.Events;

namespace TaskManager.Infrastructure.EventsQueue
{
    public class SqlServerUserScopedEventsQueue : IEnqueueEvent, IDequeueEvent
    {
        private readonly IDbConnection _connection;
        private readonly ILogger _logger;
        private readonly IUserEventsStreamScope _userEventsStreamScope;
        private readonly EventsTypesRegistry _eventsTypes;
        private readonly IDbTransaction _transaction;

        public SqlServerUserScopedEventsQueue(
            ILoggerFactory               loggerFactory, 
            IDbTransaction               transaction,
            IDbConnection                connection, 
            IUserEventsStreamScope       userEventsStreamScope,
            EventsTypesRegistry          eventsTypes)
        {
            _connection = connection;
            _userEventsStreamScope = userEventsStreamScope;
            _eventsTypes = eventsTypes;
            _logger = loggerFactory.CreateLogger("Events.Queue");
            _transaction = transaction;
        }

        public Task EnqueueAsync(IEvent @event)
        {
            try
            {
                var userId = _userEventsStreamScope.UserId;
                // Storing requires a specified user id. Otherwise UserScopeRequired is thrown
                // before anything is serialized.
                Assert.False<UserScopeRequired>(Id.IsUnspecified((string)userId));

                var eventData = EventsSerializer.Instance.Serialize(@event);
                var eventType = _eventsTypes.GetEventName(@event);
                // When a transaction is present, its own connection and the transaction are used,
                // so the insert commits or rolls back with the surrounding work.
                return _transaction != null 
                    ? _transaction.Connection.ExecuteAsync("events.Store", 
                                                           new { type = eventType, data = eventData, userId = userId }, 
                                                           _transaction, 
                                                           commandType: CommandType.StoredProcedure)
                    : _connection.ExecuteAsync("events.Store", 
                                               new { type = eventType, data = eventData, userId = userId }, 
                                               null, 
                                               commandType: CommandType.StoredProcedure);
            }
            catch (Exception e)
            {
                // Only exceptions raised before the task is returned are logged here. A failure
                // during the asynchronous execute surfaces through the returned task instead.
                _logger.LogError(e, e.Message);
                throw;
            }
        }

        public Task<EventsQueueItem?> PeekAsync()
        {
            // Runs synchronously and returns an already completed task. Columns are read by
            // position: 0 is the id, 1 the type name, 2 the serialized data and 3 the user id.
            var reader = _connection.ExecuteReader("events.Peek", null, null, null, CommandType.StoredProcedure);
            try
            {
                if (!reader.Read())
                {
                    return Task.FromResult<EventsQueueItem?>(null);
                }

                var eventId = reader.GetInt64(0);
                var type = reader.IsDBNull(1) ? null : reader.GetString(1);
                var eventType = _eventsTypes.GetEventType(type);
                // Dapper wraps the reader, so it is unwrapped to a DbDataReader to stream the data
                // column as text rather than loading it as one string.
                using (var textReader = ((DbDataReader)((IWrappedDataReader) reader).Reader).GetTextReader(2))
                {
                    var e = EventsSerializer.Instance.Deserialize(eventType, textReader);
                    var userId = reader.GetString(3);

                    return Task.FromResult<EventsQueueItem?>(new EventsQueueItem
                    {
                        Id = eventId,
                        Event = e,
                        UserId = userId
                    });
                }
            }
            finally
            {
                // Disposes the reader on every path, including the empty-queue return.
                reader.Dispose();
            }
        }

        public Task DequeueAsync(EventsQueueItem queueItem)
        {
            return _connection.ExecuteAsync("events.Dequeue", new
            {
                eventId = queueItem.Id
            }, null, commandType: CommandType.StoredProcedure);
        }
    }
}
