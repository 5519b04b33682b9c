/*
 * Rebuilds event-sourced entities from their event streams and appends their new events back. A
 * load reads the stream's version, events and concrete type, runs the events through the upcaster,
 * then builds the entity by reflection from the upcast events and the version. A save first
 * applies correlation and event ids, then appends through the stream. The synchronous members
 * block on their async counterparts. Each stage is timed in a finally block, so its Trace timing
 * is logged even when the stage throws.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using TaskManager.Application;
using TaskManager.Common;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Commands;
using TaskManager.Infrastructure.Events;

namespace TaskManager.Infrastructure.Repositories;

/// <summary>
/// The concrete type built on load is the one the stream reports, so it can be a type derived from
/// T. That type needs a public constructor taking the event collection and the stream version.
/// </summary>
public abstract class EventSourcedEntityRepository<T> :
    IEventSourcedEntityRepository<T>
    where T : IEventSourcedEntity<T>
{
    private readonly IEventsStream<T> _stream;
    private readonly IApplyEventId _eventIdApplicator;
    private readonly IUpcastEvents<T> _eventsUpcaster;
    private readonly IApplyCorrelationId _correlationIdApplicator;
    /// <summary>
    /// Every timing below goes to this one logger category, so performance tracing can be turned on
    /// or off separately from other logging.
    /// </summary>
    private readonly ILogger _performanceLogger;

    protected EventSourcedEntityRepository(IApplyEventId eventIdApplicator,
        IApplyCorrelationId correlationIdApplicator,
        IEventsStream<T> eventsStream,
        IUpcastEvents<T> eventsUpcaster,
        ILoggerFactory loggerFactory)
    {
        _stream = eventsStream;

        _eventIdApplicator = eventIdApplicator;

        _eventsUpcaster = eventsUpcaster;
        _correlationIdApplicator = correlationIdApplicator;
        _performanceLogger = loggerFactory.CreateLogger("EventsSourcing.Repository.Performance");
    }

    /// <summary>
    /// Non-generic entry point. It rewraps the raw id value as Id&lt;T&gt;, so the id is read as an
    /// id of T whatever entity it came from.
    /// </summary>
    public IEventSourcedEntity GetById(IIdentityEntity id)
    {
        return GetById(new Id<T>(id.Value));
    }

    /// <summary>
    /// Blocks on the async load, so a failure surfaces wrapped in an AggregateException, as with
    /// any Task.Result.
    /// </summary>
    public T GetById(Id<T> id)
    {
        return GetByIdAsync(id).Result;
    }

    /// <summary>
    /// Times the whole load. GetEntityAsync also times the stream read, the upcast and the
    /// construction separately.
    /// </summary>
    public async Task<T> GetByIdAsync(Id<T> id)
    {
        var stopwatch = Stopwatch.StartNew();
        try
        {
            return await GetEntityAsync(id);
        }
        finally
        {
            stopwatch.Stop();
            Log.GetByIdExecutionTime(_performanceLogger, id, stopwatch.Elapsed);
        }
    }

    public async Task<T> GetByIdAsync(IDbTransaction dbTransaction, Id<T> id)
    {
        var stopwatch = Stopwatch.StartNew();
        try
        {
            return await GetEntityAsync(dbTransaction, id);
        }
        finally
        {
            stopwatch.Stop();
            Log.GetByIdExecutionTime(_performanceLogger, id, stopwatch.Elapsed);
        }
    }

    private Task<T> GetEntityAsync(IIdentityEntity entityId)
    {
        return GetEntityAsync(null, entityId);
    }

    private async Task<T> GetEntityAsync(IDbTransaction dbTransaction, IIdentityEntity entityId)
    {
        IReadOnlyCollection<IEvent> events;
        int streamVersion;
        Type entityType;

        var streamStopwatch = Stopwatch.StartNew();
        try
        {
            (streamVersion, var eventList, entityType) = await _stream.GetAll(dbTransaction, entityId);
            // Copies the events to a list so the count check and the upcaster work on a
            // materialised collection; a null list stays null.
            events = eventList?.ToList();
        }
        finally
        {
            streamStopwatch.Stop();
            Log.StreamGetAllExecutionTime(_performanceLogger, streamStopwatch.Elapsed);
        }

        // A missing or empty stream yields default, which is null for reference types. Callers
        // such as GetForUser replace it with a fresh entity using ??.
        if (events is null or {Count: 0})
        {
            return default;
        }

        var upcastStopwatch = Stopwatch.StartNew();
        try
        {
            // Upcasting runs before construction, so the entity only replays events in their
            // current shape.
            events = _eventsUpcaster.Upcast(events);
        }
        finally
        {
            upcastStopwatch.Stop();
            Log.UpcastExecutionTime(_performanceLogger, upcastStopwatch.Elapsed);
        }

        var entityCreationStopwatch = Stopwatch.StartNew();
        try
        {
            // Reflection picks the constructor that matches (events, streamVersion); if the type
            // has none, CreateInstance throws MissingMethodException.
            return (T)Activator.CreateInstance(entityType, events, streamVersion);
        }
        finally
        {
            entityCreationStopwatch.Stop();
            Log.EntityCreationTime(_performanceLogger, entityCreationStopwatch.Elapsed);
        }
    }

    /// <summary>
    /// Loads every stream of T in one blocking store call and builds one entity per stream. Unlike
    /// GetById, a stream whose events are null still yields an entity, built from an empty array.
    /// </summary>
    public IEnumerable<T> GetAll()
    {
        var stopwatch = Stopwatch.StartNew();
        try
        {
            var eventsStreams = _stream.GetAllStreams().Result;

            var list = new List<T>(eventsStreams.Count);
            foreach (var (id, events, entityType) in eventsStreams)
            {

                var domainEvents = _eventsUpcaster.Upcast(events ?? Array.Empty<IEvent>());

                // Built the same way as in GetEntityAsync, except that the second constructor
                // argument is the tuple's first element.
                var entity = (T)Activator.CreateInstance(entityType, domainEvents, id);

                list.Add(entity);
            }
            return list;
        }
        finally
        {
            stopwatch.Stop();
            Log.GetAllExecutionTime(_performanceLogger, stopwatch.Elapsed);
        }
    }

    /// <summary>
    /// Blocks until the append completes; any failure arrives wrapped in an AggregateException.
    /// </summary>
    public void Save(T entity, ICommand command)
    {
        SaveAsync(entity, command).Wait();
    }

    public Task SaveAsync(T entity, ICommand command)
    {
        return SaveAsync(null, entity, command);
    }

    public async Task SaveAsync(IDbTransaction dbTransaction, T entity, ICommand command)
    {
        // When the stream can apply correlation metadata itself, the applicator is handed to it
        // and used during Append. Otherwise the correlation ids are applied to the entity here,
        // before the append. The property is set again on the same stream instance on every save.
        if (_stream is IApplyAppendCorrelationEventMetadata appendCorrelationId)
            appendCorrelationId.AppendCorrelationMetadata = _correlationIdApplicator;
        else
            _correlationIdApplicator.Apply(entity, command);

        // Runs after the correlation step and before Append, so whatever it sets on the entity is
        // already in place when the stream reads it.
        _eventIdApplicator.Apply(entity);

        var stopwatch = Stopwatch.StartNew();
        try
        {
            await _stream.Append(dbTransaction, entity, command);
        }
        finally
        {
            stopwatch.Stop();
            Log.StreamAppendExecutionTime(_performanceLogger, entity, command, stopwatch.Elapsed);
        }
    }

    /// <summary>
    /// Holds pre-built LoggerMessage delegates for the timing messages. Each wrapper checks
    /// IsEnabled first, so work such as computing TotalMilliseconds or GetType().Name is skipped
    /// when Trace is off. Every message uses EventId 0 and is told apart by its name.
    /// </summary>
    private static class Log
    {
        private static readonly LogLevel _getByIdExecutionTimeLoggingLevel = LogLevel.Trace;

        private static readonly Action<ILogger, string, double, Exception> GetByIdExecutionTimeMessage =
            LoggerMessage.Define<string, double>(_getByIdExecutionTimeLoggingLevel,
                new EventId(0, nameof(GetByIdExecutionTime)), "GetById for id {id} took: {took}ms");

        public static void GetByIdExecutionTime(ILogger logger, Id<T> id, TimeSpan stopwatchElapsed)
        {
            if (logger.IsEnabled(_getByIdExecutionTimeLoggingLevel))
            {
                GetByIdExecutionTimeMessage(logger, id.Value, stopwatchElapsed.TotalMilliseconds, null);
            }
        }

        private static readonly LogLevel _streamGetAllExecutionTimeLoggingLevel = LogLevel.Trace;

        private static readonly Action<ILogger, double, Exception> StreamGetAllExecutionTimeMessage =
            LoggerMessage.Define<double>(_streamGetAllExecutionTimeLoggingLevel,
                new EventId(0, nameof(StreamGetAllExecutionTime)),
                "Stream.GetAll took: {took}ms");

        public static void StreamGetAllExecutionTime(ILogger logger, TimeSpan elapsed)
        {
            if (logger.IsEnabled(_streamGetAllExecutionTimeLoggingLevel))
            {
                StreamGetAllExecutionTimeMessage(logger, elapsed.TotalMilliseconds, null);
            }
        }

        private static readonly LogLevel _streamAppendExecutionTimeLoggingLevel = LogLevel.Trace;

        private static readonly Action<ILogger, string, long, double, Exception> StreamAppendExecutionTimeMessage =
            LoggerMessage.Define<string, long, double>(_streamAppendExecutionTimeLoggingLevel,
                new EventId(0, nameof(StreamAppendExecutionTime)),
                "StreamAppend for stream type {type} in command {commandId} took: {took}ms");

        public static void StreamAppendExecutionTime(ILogger logger, T entity, ICommand command, TimeSpan elapsed)
        {
            if (logger.IsEnabled(_streamAppendExecutionTimeLoggingLevel))
            {
                // Logs the entity's runtime type name; a null command is logged with commandId 0.
                StreamAppendExecutionTimeMessage(logger, entity.GetType().Name, command?.CommandId ?? 0,
                    elapsed.TotalMilliseconds, null);
            }
        }

        private static readonly LogLevel _getAllExecutionTimeLoggingLevel = LogLevel.Trace;

        private static readonly Action<ILogger, double, Exception> GetAllExecutionTimeMessage =
            LoggerMessage.Define<double>(_getAllExecutionTimeLoggingLevel,
                new EventId(0, nameof(GetAllExecutionTime)),
                "GetAllExecutionTime took: {took}ms");

        public static void GetAllExecutionTime(ILogger logger, TimeSpan elapsed)
        {
            if (logger.IsEnabled(_getAllExecutionTimeLoggingLevel))
            {
                GetAllExecutionTimeMessage(logger, elapsed.TotalMilliseconds, null);
            }
        }

        private static readonly LogLevel _upcastExecutionTimeLoggingLevel = LogLevel.Trace;

        private static readonly Action<ILogger, double, Exception> UpcastExecutionTimeMessage =
            LoggerMessage.Define<double>(_upcastExecutionTimeLoggingLevel,
                new EventId(0, nameof(UpcastExecutionTime)),
                "Upcast events took: {took}ms");
        public static void UpcastExecutionTime(ILogger logger, TimeSpan elapsed)
        {
            if (logger.IsEnabled(_upcastExecutionTimeLoggingLevel))
            {
                UpcastExecutionTimeMessage(logger, elapsed.TotalMilliseconds, null);
            }
        }

        private static readonly LogLevel _entityCreationTimeLoggingLevel = LogLevel.Trace;

        private static readonly Action<ILogger, double, Exception> EntityCreationTimeMessage =
            LoggerMessage.Define<double>(_entityCreationTimeLoggingLevel,
                new EventId(0, nameof(EntityCreationTime)),
                "Entity created in: {took}ms");

        public static void EntityCreationTime(ILogger logger, TimeSpan elapsed)
        {
            if (logger.IsEnabled(_entityCreationTimeLoggingLevel))
            {
                EntityCreationTimeMessage(logger, elapsed.TotalMilliseconds, null);
            }
        }
    }
}
