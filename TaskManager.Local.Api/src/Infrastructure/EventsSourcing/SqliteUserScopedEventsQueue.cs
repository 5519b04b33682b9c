/*
 * Stores events in a SQLite events_queue table, tagged with the current user, and hands them back
 * one at a time in Id order. EnqueueAsync inserts a row with zero attempts inside the injected
 * transaction. PeekAsync reads the oldest row not yet processed, deserializes its event, and
 * claims it by raising the attempt count. DequeueAsync then stamps ProcessedAt so later peeks skip
 * the row. The four SQL texts are static, built by the first instance constructed and shared by
 * all later ones.
 */
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using TaskManager.Common;
using TaskManager.Common.IdGeneration;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Queue;
using TaskManager.EventsSourcing;
using TaskManager.Infrastructure.EventsQueue;
using TaskManager.Infrastructure.Events;
using Dapper;
using Microsoft.Extensions.Logging;

namespace TaskManager.Local.Api.Infrastructure.EventsSourcing;

class SqliteUserScopedEventsQueue : IEnqueueEvent, IDequeueEvent
{
    /// <summary>
    /// Si <c>true</c>, l'enregistrement des requêtes SQL a eu lieu.
    /// </summary>
    static bool IsInitialized = false;

    /// <summary>
    /// L'objet de synchronisation en exclusion mutuelle.
    /// </summary>
    static readonly object SyncRoot = new();

    /// <summary>
    /// La requête SQL permettant d'empiler un nouvel élément sur la queue.
    /// </summary>
    /// <name>EnqueueItemQueryText</name>
    static string? EnqueueItemQueryText { get; set; }

    /// <summary>
    /// La requête SQL permettant de consulter l'élément suivant de la queue.
    /// </summary>
    /// <name>PeekNextItemQueryText</name>
    static string? PeekNextItemQueryText { get; set; }

    /// <summary>
    /// La requête SQL permettant d'incrémenter le nombre de tentatives de traitement d'un élément.
    /// </summary>
    /// <name>UpdateItemAttemptQueryText</name>
    static string? UpdateItemAttemptQueryText { get; set; }

    /// <summary>
    /// La requête SQL permettant de supprimer un élément de la queue.
    /// </summary>
    /// <name>DequeueItemQueryText</name>
    static string? DequeueItemQueryText { get; set; }

    readonly IDbConnection _connection;
    readonly IGenerateIdentifier _idGenerator;
    /// <summary>
    /// Used only by EnqueueAsync; the peek, attempt update and dequeue commands run on the
    /// connection without it.
    /// </summary>
    readonly IDbTransaction _transaction;
    readonly ILogger _logger;
    readonly IUserEventsStreamScope _userEventsStreamScope;
    readonly ISerializeEvent _eventsSerializer;
    readonly IDeserializeEvent _eventsDeserializer;
    readonly EventsTypesRegistry _eventsTypes;

    public SqliteUserScopedEventsQueue(
        ILoggerFactory loggerFactory,
        IGenerateIdentifier idGenerator,
        IDbTransaction transaction,
        IDbConnection connection,
        IUserEventsStreamScope userEventsStreamScope,
        ISerializeEvent eventsSerializer,
        IDeserializeEvent eventsDeserializer,
        EventsTypesRegistry eventsTypes)
    {
        // Double-checked test: the outer check skips the lock once the texts exist, and the inner
        // check stops a thread that waited on the lock from building them again.
        if (!IsInitialized)
        {
            lock (SyncRoot)
            {
                if (!IsInitialized)
                {
                    EnqueueItemQueryText = BuildEnqueueItemQueryText();
                    PeekNextItemQueryText = BuildPeekNextItemQueryText();
                    UpdateItemAttemptQueryText = BuildUpdateItemAttemptQueryText();
                    DequeueItemQueryText = BuildDequeueItemQueryText();

                    IsInitialized = true;
                }
            }
        }

        _idGenerator = idGenerator;
        _transaction = transaction;
        _connection = connection;
        _userEventsStreamScope = userEventsStreamScope;
        _eventsSerializer = eventsSerializer;
        _eventsDeserializer = eventsDeserializer;
        _eventsTypes = eventsTypes;
        // The logger category is the fixed string Events.Queue, not the class name.
        _logger = loggerFactory.CreateLogger("Events.Queue");
    }

    public Task EnqueueAsync(IEvent @event)
    {
        try
        {
            Id<User> userId = _userEventsStreamScope.UserId;
            // Every queued row must belong to a user, so the scope's id must be specified before
            // anything is serialized; the assertion is typed by UserScopeRequired.
            Assert.True<UserScopeRequired>(Id.IsSpecified((string)userId));

            string eventData = _eventsSerializer.Serialize(@event);
            var parameters = new
            {
                id = _idGenerator.Next(),
                data = eventData,
                eventName = _eventsTypes.GetEventName(@event),
                userId = userId
            };

            // The insert joins the caller's transaction, so the row is committed or rolled back
            // with it.
            return _connection.ExecuteAsync(EnqueueItemQueryText!, parameters, _transaction);
        }
        catch (Exception e)
        {
            // Logged at Debug level and rethrown unchanged; only exceptions raised before the task
            // is returned reach this catch.
            Log.EnqueueEventFailed(_logger, @event, e);
            throw;
        }
    }

    public async Task<EventsQueueItem?> PeekAsync()
    {
        long queueItemId;
        int attemptsCount;
        string userId;
        IEvent @event;

        // The query yields at most one row: the lowest Id whose ProcessedAt is null.
        using (IDataReader reader = await _connection.ExecuteReaderAsync(PeekNextItemQueryText!))
        {
            if (!reader.Read())
            {
                // An empty queue, or one where every row is processed, yields null.
                return null;
            }

            // Ordinals follow the SELECT column order: Id 0, AttemptsCount 1, EventName 2, Data 3,
            // UserId 4.
            queueItemId = reader.GetInt64(0);
            attemptsCount = reader.GetInt32(1);
            string? eventName = reader.IsDBNull(2) ? null : reader.GetString(2);
            userId = reader.GetString(4);

            // Dapper returns a wrapped reader; unwrapping it to the provider's DbDataReader
            // exposes GetTextReader, so the Data column is read as a stream by the deserializer.
            var wrapped = (IWrappedDataReader)reader;
            using (TextReader textReader = ((DbDataReader)wrapped.Reader).GetTextReader(3))
            {
                Type eventType = _eventsTypes.GetEventType(eventName!);
                @event = _eventsDeserializer.Deserialize(eventType, textReader)!;
            }
        }

        // Optimistic claim: the update only matches while AttemptsCount still holds the value
        // read, e.g. read 2, the row becomes 3 only where it is still 2; if another consumer
        // changed it first, no row is updated.
        int attemptsUpdated = await _connection.ExecuteAsync(
            UpdateItemAttemptQueryText!,
            new
            {
                id = queueItemId,
                attempt = attemptsCount + 1,
                peekDate = ApplicationTime.UtcNow,
                previousAttempt = attemptsCount,
            });

        // Zero rows updated means the item was claimed elsewhere, so the caller gets null just as
        // for an empty queue, even though the event was already deserialized.
        if (attemptsUpdated != 1)
        {
            return null;
        }

        // The attempt count is not passed on; the consumer gets only the row Id, the event and its
        // user.
        return new EventsQueueItem
        {
            Id = queueItemId,
            Event = @event,
            UserId = userId
        };
    }

    /// <summary>
    /// Marks the row processed instead of deleting it; the ProcessedAt IS NULL condition turns a
    /// repeat call for the same item into a no-op that keeps the first timestamp.
    /// </summary>
    public async Task DequeueAsync(EventsQueueItem queueItem)
    {
        await _connection.ExecuteAsync(DequeueItemQueryText!,
            new { id = queueItem.Id, processDate = ApplicationTime.UtcNow });
    }

    static string BuildPeekNextItemQueryText()
    {
        var stringBuilder = new StringBuilder();
        stringBuilder.AppendLine("SELECT Id");
        stringBuilder.AppendLine("     , AttemptsCount");
        stringBuilder.AppendLine("     , EventName");
        stringBuilder.AppendLine("     , Data");
        stringBuilder.AppendLine("     , UserId");
        stringBuilder.AppendLine("FROM events_queue");
        stringBuilder.AppendLine("WHERE ProcessedAt IS NULL");
        stringBuilder.AppendLine("ORDER BY Id ASC");
        stringBuilder.AppendLine("LIMIT 1");

        return stringBuilder.ToString();
    }

    /// <summary>
    /// Compare-and-set on AttemptsCount; LastPeekAt records when the item was last claimed.
    /// </summary>
    static string BuildUpdateItemAttemptQueryText()
    {
        var stringBuilder = new StringBuilder();
        stringBuilder.AppendLine("UPDATE events_queue");
        stringBuilder.AppendLine("SET AttemptsCount = @attempt, LastPeekAt = @peekDate");
        stringBuilder.AppendLine("WHERE Id = @id AND AttemptsCount = @previousAttempt");

        return stringBuilder.ToString();
    }

    /// <summary>
    /// ProcessedAt is not written here; the peek query only returns rows where it is null.
    /// </summary>
    static string BuildEnqueueItemQueryText()
    {
        var stringBuilder = new StringBuilder();
        stringBuilder.Append("INSERT INTO events_queue (Id, EventName, Data, UserId, AttemptsCount)");
        stringBuilder.AppendLine("VALUES (@id, @eventName, @data, @userId, 0);");

        return stringBuilder.ToString();
    }

    /// <summary>
    /// The ProcessedAt IS NULL guard means only the first completion of an item is recorded.
    /// </summary>
    static string BuildDequeueItemQueryText()
    {
        var stringBuilder = new StringBuilder();
        stringBuilder.AppendLine("UPDATE events_queue");
        stringBuilder.AppendLine("SET ProcessedAt = @processDate");
        stringBuilder.AppendLine("WHERE Id = @id AND ProcessedAt IS NULL");

        return stringBuilder.ToString();
    }

    static class Log
    {
        public static void EnqueueEventFailed(ILogger logger, IEvent @event, Exception exception)
        {
            _enqueueFailedMessage(logger, @event.GetType().Name, exception);
        }

        /// <summary>
        /// LoggerMessage.Define builds the formatting delegate once, and the event's runtime type
        /// name fills {eventType}.
        /// </summary>
        readonly static Action<ILogger, string, Exception?> _enqueueFailedMessage =
            LoggerMessage.Define<string>(LogLevel.Debug, new EventId(0, nameof(EnqueueEventFailed)),
                "An error occured while enqueuing event {eventType}");
    }
}
