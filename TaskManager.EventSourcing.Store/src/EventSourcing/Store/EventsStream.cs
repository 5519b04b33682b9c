/*
 * Stores and reads event-sourced entity streams in two SQL tables through Dapper: a head row per
 * stream with its version and type descriptor, and one row per event with its serialized data. A
 * read fetches the head first, then the events whose ids fall in the range the id guard gives for
 * the head's versions, and deserializes each by its registered name. An append runs in one
 * transaction. It creates the head at version 0 if needed, checks the head still has the caller's
 * loaded version, inserts each event and hands it to the queue and the stream subscriptions, then
 * moves the head version with a conditional update that must touch exactly one row. When the
 * mapper requires a scope, every statement also filters on or writes OwnerUserId with the current
 * scope value.
 */
using Dapper;
using Microsoft.Extensions.Logging;
using System.Data;
using System.Data.Common;
using System.Text;
using TaskManager.Common;
using TaskManager.Common.DataAccess;
using TaskManager.Common.Exceptions;
using TaskManager.EventSourcing.Commands;
using TaskManager.EventSourcing.Events;
using TaskManager.EventSourcing.Queue;
using TaskManager.EventSourcing.StreamsSubscriptions;
using TaskManager.EventsSourcing;

namespace TaskManager.EventSourcing.Store;

/// <summary>
/// TEntity selects the mapper, which supplies the table names, read hints, stream name, stream type
/// and type discriminators used by every statement built here.
/// </summary>
public class EventsStream<TEntity> : IEventsStream<TEntity> where TEntity : IEventSourcedEntity<TEntity>
{
    private readonly ISerializeEvent _eventSerializer;
    private readonly IDeserializeEvent _eventDeserializer;
    private readonly EventsTypesRegistry _eventsTypes;
    private readonly ITrackStoredEvents _storedEventsTracker;
    private readonly IMapEventStream<TEntity> _mapper;
    private readonly IEventsStreamScope _eventsStreamScope;
    private readonly ILogger _logger;
    /// <summary>
    /// Turns a stream version into the lowest or highest event id that may belong to it; both reads
    /// and appends bound EventId with it.
    /// </summary>
    private readonly IDefineDomainEventIdsRangeForVersion _domainEventIdRangeGuard;
    private readonly IDbConnectionFactory _dbConnectionFactory;
    private readonly IEnqueueEventFactory _eventsQueueFactory;
    private readonly ICreateEventStreamSubscriptions _eventStreamSubscriptionsFactory;
    /// <summary>
    /// Returned when no head row matches: version 0 with null events and a null stream type, so
    /// callers must test events for null, not for emptiness.
    /// </summary>
    private static (int version, IReadOnlyCollection<IEvent> events, Type streamType) StreamNotFound => (0,null,null);

    public EventsStream(
        IDbConnectionFactory dbConnectionFactory, 
        ISerializeEvent eventSerializer, 
        IDeserializeEvent eventDeserializer,
        EventStreamMapper<TEntity> mapper, 
        IEventsStreamScope eventsStreamScope, 
        ILoggerFactory loggerFactory, 
        IEnqueueEventFactory eventsQueueFactory, 
        ICreateEventStreamSubscriptions eventStreamSubscriptionsFactory,
        IDefineDomainEventIdsRangeForVersion domainEventIdRangeGuard,
        EventsTypesRegistry eventsTypes, 
        ITrackStoredEvents storedEventsTracker)
    {
        _eventSerializer = eventSerializer;
        _eventDeserializer = eventDeserializer;
        _mapper = mapper;
        _eventsStreamScope = eventsStreamScope;
        _eventsQueueFactory = eventsQueueFactory;
        // The logger category is the fixed string "EventsStream", not the generic type name.
        _logger = loggerFactory.CreateLogger("EventsStream");
        _logger.LogTrace("Using streams scope {streamsScope}", eventsStreamScope);
        _dbConnectionFactory = dbConnectionFactory;
        _eventStreamSubscriptionsFactory = eventStreamSubscriptionsFactory;
        _domainEventIdRangeGuard = domainEventIdRangeGuard;
        _eventsTypes = eventsTypes;
        _storedEventsTracker = storedEventsTracker;
    }

    /// <summary>
    /// Gives the same result as GetAll(entityId); opens and disposes its own connection for the
    /// single read.
    /// </summary>
    public async Task<(int version, IReadOnlyCollection<IEvent> events, Type streamType)> GetAllEvents(IIdentityEntity entityId)
    {
        using (var db = _dbConnectionFactory.Create())
        {
            var result = await GetAll(db, null, entityId);
            return (result.version, result.events, result.streamType);
        }
    }

    public async Task<(int version, IReadOnlyCollection<IEvent> events, Type streamType)> GetAll(IIdentityEntity entityId)
    {
        using (var db = _dbConnectionFactory.Create())
        {
            return await GetAll(db, null, entityId);
        }
    }

    /// <summary>
    /// A null transaction reads on a fresh connection; otherwise the read runs on the transaction's
    /// own connection, so it sees rows that transaction has written but not yet committed.
    /// </summary>
    public async Task<(int version, IReadOnlyCollection<IEvent> events, Type streamType)> GetAll(IDbTransaction dbTransaction, IIdentityEntity entityId)
    {
        (int version, IReadOnlyCollection<IEvent> events, Type streamType) result;

        if (dbTransaction == null)
        {
            using (var db = _dbConnectionFactory.Create())
            {
                return await GetAll(db, null, entityId);
            }
        }
        else
        {
            result = await GetAll(dbTransaction.Connection, dbTransaction, entityId);
        }
        return result;
    }

    private async Task<(int version, IReadOnlyCollection<IEvent> events, Type streamType)> GetAll(IDbConnection db, IDbTransaction dbTransaction, IIdentityEntity entityId)
    {
        var streamPredicate = BuildStreamQueryPredicate("es", entityId);
        var scopePredicate = BuildScopePredicate("es");
        
        var parameters = new DynamicParameters();
        parameters.AddDynamicParams(streamPredicate.Parameters);
        parameters.AddDynamicParams(scopePredicate.Parameters);

        var streamInfoQuery = $"select es.Version, es.InitialVersion, es.TypeDescriptor" +
                              $" from {_mapper.StreamTableName} es {_mapper.StreamTableReadQueryHint} " +
                              $"where {streamPredicate}  and {scopePredicate}";

        // The head is matched on StreamId, StreamName and, when scoped, OwnerUserId; no match
        // means the stream does not exist, and the events query is skipped.
        var streamState = await db.QueryFirstOrDefaultAsync<StreamHead>(streamInfoQuery, parameters, transaction: dbTransaction);
        if (streamState == null)
        {
            return StreamNotFound;
        }

        // Bounds the event ids by the head's versions: with InitialVersion 0 and Version 3, ids
        // run from MinimalEventId(0) to MaximalEventId(3), so event rows with ids above what the
        // current Version allows are not returned.
        parameters.Add("fromEventId", _domainEventIdRangeGuard.MinimalEventId(streamState.InitialVersion));
        parameters.Add("toEventId", _domainEventIdRangeGuard.MaximalEventId(streamState.Version));

        // With a scope this yields "e.StreamId = es.StreamId AND e.OwnerUserId = es.OwnerUserId";
        // without one, only the StreamId equality.
        var eventStreamJoinCondition = BuildJoinClause("e", streamPredicate.Alias);

        var eventsQuery = new StringBuilder();
        eventsQuery.AppendLine($"select e.EventName, e.Data");
        eventsQuery.AppendLine($"from {_mapper.StreamTableName} es {_mapper.EventsTableReadQueryHint}");
        eventsQuery.AppendLine($" left join {_mapper.EventsTableName} e {_mapper.EventsTableReadQueryHint}");
        eventsQuery.AppendLine($"on {eventStreamJoinCondition}");
        eventsQuery.AppendLine($"where ({streamPredicate})");
        eventsQuery.AppendLine($"and {scopePredicate}");
        eventsQuery.AppendLine("and e.EventId >= @fromEventId and e.EventId <= @toEventId");
        // Ascending EventId is the order in which the events are replayed, and the order of the
        // returned list.
        eventsQuery.AppendLine("order by e.EventId asc");

        var events = new List<IEvent>();
        using (var dataReader = await db.ExecuteReaderAsync(eventsQuery.ToString(), parameters, transaction: dbTransaction))
        {
            // Dapper returns a wrapped reader; the underlying DbDataReader is needed for
            // GetTextReader, which streams the Data column to the deserializer instead of loading
            // it as one string.
            var reader = (DbDataReader)((IWrappedDataReader)dataReader).Reader;
        
            while (dataReader.Read())
            {
                // A NULL EventName is passed to the registry as null, and then hits the
                // unknown-event check below.
                var eventName = dataReader.IsDBNull(0) ? null : dataReader.GetString(0);
                using (var textReader = reader.GetTextReader(1))
                {
                    var eventType = _eventsTypes.GetEventType(eventName);
                    // An unregistered name throws and aborts the whole read, so no partial event
                    // list is returned.
                    if (eventType == null)
                    {
                        throw new InvalidOperationException("Unknown event " + eventName +", cannot deserialize");
                    }
                    events.Add(_eventDeserializer.Deserialize(eventType, textReader));
                }
            }
        }

        // The stored discriminator is mapped back to a concrete stream type, which may be a
        // subtype of TEntity.
        var streamType = _mapper.GetStreamTypeByDiscriminatorValue(streamState.TypeDescriptor);
        

        return (streamState.Version, events, streamType);
    }

    /// <summary>
    /// Delegates to GetAllStreams(), which opens its own connection, and reshapes each entry into
    /// the same tuple.
    /// </summary>
    public async Task<IReadOnlyCollection<(int version, IReadOnlyCollection<IEvent> events, Type streamType)>> GetAllStreamsEvents()
    {
        using (var db = _dbConnectionFactory.Create())
        {
            if (db.State != ConnectionState.Open) db.Open();
            return (await GetAllStreams()).Select(x => (x.version, x.events, x.streamType)).ToList();
        }
    }

    /// <summary>
    /// Reads every stream on the caller's connection and transaction instead of a new connection.
    /// </summary>
    public async Task<IReadOnlyCollection<(int version, IReadOnlyCollection<IEvent> events, Type streamType)>> GetAllStreamsEvents(IDbConnection dbConnection, IDbTransaction dbTransaction)
    {
        return (await GetAllStreams(dbConnection, dbTransaction)).Select(x => (x.version, x.events, x.streamType)).ToList();
    }

    public async Task<IReadOnlyCollection<(int version, IReadOnlyCollection<IEvent> events, Type streamType)>> GetAllStreams()
    {
        using (var db = _dbConnectionFactory.Create())
        {
            return await GetAllStreams(db, null);
        }
    }

    /// <summary>
    /// Loads every stream with this StreamName in the current scope in one query, then splits the
    /// rows into one entry per stream. The join is inner, so streams without event rows are not
    /// returned. Unlike GetAll, no event id range is applied.
    /// </summary>
    private async Task<IReadOnlyCollection<(int version, IReadOnlyCollection<IEvent> events, Type streamType)>> GetAllStreams(IDbConnection db, IDbTransaction transaction)
    {
        var eventStreamJoinCondition = BuildJoinClause("e", "es");
        var scopePredicate = BuildScopePredicate("es");

        var eventsQuery = new StringBuilder();
        eventsQuery.AppendLine("select es.StreamId, es.TypeDescriptor, es.Version, e.EventName, e.Data");
        eventsQuery.AppendLine($"from {_mapper.StreamTableName} es");
        eventsQuery.AppendLine($" join {_mapper.EventsTableName} e on {eventStreamJoinCondition}");
        // StreamName is unqualified here; only the scope predicate carries the "es" alias.
        eventsQuery.AppendLine($"where StreamName=@streamName");
        eventsQuery.AppendLine($"and {scopePredicate}");
        // The grouping below relies on this order: all rows of one stream must be adjacent, with
        // events in id order.
        eventsQuery.AppendLine("order by es.StreamId asc, e.EventId asc");

        var streamsEvents = new List<(int version, List<IEvent> events, Type streamType)>();
        
        var parameters = new DynamicParameters();
        parameters.Add("streamName", _mapper.StreamName, DbType.AnsiString);
        parameters.AddDynamicParams(scopePredicate.Parameters);

        using (var dataReader = await db.ExecuteReaderAsync(eventsQuery.ToString(), parameters, transaction: transaction))
        {   
            var innerReader = (IWrappedDataReader)dataReader;
            var reader = (DbDataReader)innerReader.Reader;

            // Starts with a default pair whose key is null, so the first row always opens a new
            // stream entry.
            KeyValuePair<Id<TEntity>, (int version, List<IEvent> events, Type streamType)> currentStreamData = default;
            while (dataReader.Read())
            {
                var streamKey = new Id<TEntity>(dataReader.GetString(0));
                // A change of StreamId opens a new entry. For rows A/e1, A/e2 and B/e3 this
                // creates two entries: A with two events and B with one. Version and type are read
                // from the head columns of the first row of each stream.
                if (string.CompareOrdinal((string)currentStreamData.Key, (string)streamKey) != 0)
                {
                    var streamType = _mapper.GetStreamTypeByDiscriminatorValue(dataReader.GetString(1));
                    var version = dataReader.GetInt32(2);
                    currentStreamData = new KeyValuePair<Id<TEntity>, (int version, List<IEvent> events, Type streamType)>(streamKey, (version, new List<IEvent>(), streamType));
                    // The tuple is copied into the list, but both copies refer to the same
                    // List<IEvent>, so events added through currentStreamData later still reach
                    // this entry.
                    streamsEvents.Add(currentStreamData.Value);
                }

                using (var textReader = reader.GetTextReader(4))
                {
                    var eventName = dataReader.IsDBNull(3) ? null : dataReader.GetString(3);
                    var eventType = _eventsTypes.GetEventType(eventName);
                    currentStreamData.Value.events.Add(_eventDeserializer.Deserialize(eventType, textReader));
                }
            }
        }

        // No matching rows gives an empty array, not null.
        if (streamsEvents.Count == 0)
        {
            return Array.Empty<(int version, IReadOnlyCollection<IEvent> events, Type streamType)>();
        }

        // Each List<IEvent> is exposed as IReadOnlyCollection without copying.
        return new System.Collections.ObjectModel.ReadOnlyCollection<(int version, IReadOnlyCollection<IEvent> events, Type streamType)>(
            streamsEvents.Select(x => (x.version, (IReadOnlyCollection<IEvent>)x.events, x.streamType)).ToList());
    }

    /// <summary>
    /// Opens a connection and a transaction only to run the read; the transaction is disposed
    /// without commit.
    /// </summary>
    public int GetStreamVersion(IIdentityEntity entityId)
    {
        using (var db = _dbConnectionFactory.Create())
        {
            if (db.State != ConnectionState.Open) db.Open();

            using (var t = db.BeginTransaction())
            {
                return GetStreamVersion(t, entityId);
            }
        }
    }

    /// <summary>
    /// Matches the head on StreamId and scope only, not StreamName. Dapper's
    /// ExecuteScalar&lt;int&gt; yields 0 when no row is found, which is also the version a newly
    /// initialized head starts at.
    /// </summary>
    public int GetStreamVersion(IDbTransaction transaction, IIdentityEntity entityId)
    {
        var predicate = BuildScopePredicate("es");

        var query = new StringBuilder();
        query.AppendLine("select es.Version");
        query.AppendLine($"from {_mapper.StreamTableName} es {_mapper.StreamTableReadQueryHint}");
        query.AppendLine("where es.StreamId = @streamId");
        query.AppendLine($"  and ({predicate})");

        var parameters = new DynamicParameters();
        parameters.Add("streamId", entityId.Value, DbType.AnsiString);
        parameters.AddDynamicParams(predicate.Parameters);

        var version = transaction.Connection.ExecuteScalar<int>(query.ToString(), param: parameters, transaction: transaction);
        return version;
    }

    /// <summary>
    /// Takes the discriminator from the entity's runtime type and runs in its own transaction; a
    /// null committedVersion leaves CommittedVersion as stored.
    /// </summary>
    public Task Append(IEventSourcedEntity<TEntity> entity, IEnumerable<IEvent> events, int unmutatedVersion,
                      int mutatedVersion, long commandId)
    {
        return Append(entity.Id, _mapper.GetStreamDiscriminatorValue(entity.GetType()), events, unmutatedVersion, mutatedVersion, null, commandId);
    }

    public Task Append(IDbTransaction dbTransaction, IEventSourcedEntity<TEntity> entity, IEnumerable<IEvent> events,
        int unmutatedVersion, int mutatedVersion, long commandId)
    {
        return Append(dbTransaction, entity.Id, _mapper.GetStreamDiscriminatorValue(entity.GetType()), events, unmutatedVersion, mutatedVersion, null, commandId);
    }

    public Task Append(IDbTransaction dbTransaction, IEventSourcedEntity<TEntity> entity, ICommand command)
    {
        // An entity that applied no event keeps its loaded version, so nothing is appended.
        var mutatedVersion = entity.MutatingEvents.Any() ? entity.MutatedVersion : entity.UnmutatedVersion;
        // Without a command the events and head are recorded with command id 0.
        var commandId = command?.CommandId ?? 0;
        // A null transaction selects the overload that opens, commits and disposes its own
        // connection and transaction.
        return dbTransaction == null
            ? Append(entity, entity.MutatingEvents, entity.UnmutatedVersion, mutatedVersion, commandId)
            : Append(dbTransaction, entity, entity.MutatingEvents, entity.UnmutatedVersion, mutatedVersion, commandId);
    }

    /// <summary>
    /// Wraps the transactional append in a new transaction and commits it only if every step
    /// succeeds. EventsStreamsVersionChanged triggers an explicit rollback and is rethrown; any
    /// other exception leaves the transaction uncommitted when it is disposed.
    /// </summary>
    public async Task Append(IIdentityEntity entityId, string typeDescriptor, IEnumerable<IEvent> events, int unmutatedVersion, int mutatedVersion, int? committedVersion, long commandId)
    {
        using (var db = _dbConnectionFactory.Create())
        {
            if (db.State != ConnectionState.Open) db.Open();
            using (var transaction = db.BeginTransaction())
            {
                try
                {
                    await Append(transaction, entityId, typeDescriptor, events, unmutatedVersion, mutatedVersion, committedVersion, commandId);
                    transaction.Commit();
                }
                catch(EventsStreamsVersionChanged)
                {
                    transaction.Rollback();
                    throw;
                }
            }
        }
    }

    /// <summary>
    /// The transactional append. unmutatedVersion is the version the entity was loaded at, and
    /// mutatedVersion is the version after its events. committedVersion, when not null, is written
    /// to the head's CommittedVersion. Every write uses the caller's transaction, so a throw at any
    /// step leaves the caller to roll back.
    /// </summary>
    public async Task Append(IDbTransaction transaction, IIdentityEntity entityId, string typeDiscriminator, IEnumerable<IEvent> events, int unmutatedVersion, int mutatedVersion, int? committedVersion, long commandId)
    {
        // Existence is checked before the events are examined, because it also decides whether the
        // head version is checked at the end when there are no events.
        var streamExists = await CheckIfStreamExists(entityId, transaction).ConfigureAwait(false);

        if (events.Any())
        {
            if (!streamExists)
            {
                // A new head starts at Version 0, so appends to a new entity must pass
                // unmutatedVersion 0 to pass the check below.
                await InitializeStream(entityId, typeDiscriminator, transaction).ConfigureAwait(false);
                streamExists = true;
            }

            var currentVersion = GetStreamVersion(transaction, entityId);
            // Optimistic concurrency: if the stored version is 4 but the entity was loaded at 3,
            // another writer has appended in between and this append fails before inserting
            // anything.
            if (currentVersion != unmutatedVersion)
            {
                throw new EventStreamVersionChanged(entityId.Value, currentVersion, unmutatedVersion);
            }

            // At least one version step is required when events exist, e.g. 3 to 3 is rejected.
            if (mutatedVersion <= unmutatedVersion)
            {
                throw new EventStreamWrongMutatedVersion(unmutatedVersion, mutatedVersion);
            }

            var queue = _eventsQueueFactory.Create(transaction);
            var streamType = _mapper.StreamType;
            var subscriptions = _eventStreamSubscriptionsFactory.Create(transaction, streamType, _eventsStreamScope);
            // Events may only carry ids of the versions being added: for 3 to 5 the allowed ids
            // run from MinimalEventId(4) to MaximalEventId(5).
            var minimalPossibleEventId = _domainEventIdRangeGuard.MinimalEventId(unmutatedVersion + 1);
            var maximalPossibleEventId = _domainEventIdRangeGuard.MaximalEventId(mutatedVersion);
            
            foreach (var domainEvent in events)
            {
                if (domainEvent.EventId < minimalPossibleEventId || domainEvent.EventId > maximalPossibleEventId)
                {
                    throw new EventIdOutOfRange(_mapper.StreamType, domainEvent.EventId, unmutatedVersion, mutatedVersion);
                }

                // Each event is inserted, queued and applied to the subscriptions in turn; the
                // queue and subscriptions are built on this transaction, so they share its
                // outcome.
                await AppendEvent(entityId, domainEvent, commandId, unmutatedVersion, mutatedVersion, transaction.Connection, transaction).ConfigureAwait(false);
                await queue.EnqueueAsync(domainEvent);

                await subscriptions.UpdateAsync(new StreamName(_mapper.StreamName), entityId.Value, domainEvent);
            }

            // Counts the appended events once per append, after every event has been written.
            EventStoreEventsSource.Instance.UpdateStoredEventsCount(events.Count());

            await _storedEventsTracker.EventStored(events, entityId, _mapper.StreamName, _mapper.StreamType, typeDiscriminator, unmutatedVersion, mutatedVersion, commandId);
        }
        else if (unmutatedVersion != mutatedVersion)
        {
            throw new CannotChangeVersionWithoutEvents();
        }

        // Also runs with no events on an existing stream: the update rewrites Version to its own
        // value and still needs one row, which confirms the version did not change. A missing
        // stream with no events writes nothing.
        if (streamExists)
        {
            var raws = await AcceptEvents(entityId, unmutatedVersion, mutatedVersion, committedVersion, transaction).ConfigureAwait(false);

            if (raws != 1)
            {
                // The current version is not known here, so it is reported as null.
                throw new EventStreamVersionChanged(entityId.Value, null, unmutatedVersion);
            }
        }
    }

    /// <summary>
    /// Deletes the stream's events and then its head in one committed transaction. Both statements
    /// share one parameter set and match on StreamId and scope but not on StreamName. The work runs
    /// synchronously and a completed task is returned.
    /// </summary>
    public Task Remove(IIdentityEntity key)
    {
        var predicate = BuildScopePredicate(null);

        var eventsDeleteQuery = BuildEventsDeleteQuery();

        var streamDeleteQuery = $"delete from {_mapper.StreamTableName}\r\n" +
                                 $"where StreamId=@streamId AND {predicate}";
        var parameters = new DynamicParameters();
        parameters.Add("streamId", key.Value, DbType.AnsiString);
        parameters.AddDynamicParams(predicate.Parameters);

        using (var db = _dbConnectionFactory.Create())
        {
            if (db.State != ConnectionState.Open) db.Open();
            using (var transaction = db.BeginTransaction())
            {
                db.Execute(eventsDeleteQuery, parameters, transaction: transaction);
                db.Execute(streamDeleteQuery, parameters, transaction: transaction);

                transaction.Commit();
            }
        }
        return Task.CompletedTask;
    }

    /// <summary>
    /// Without a scope, the predicate renders as "1 = 1", so the trailing AND stays valid SQL.
    /// </summary>
    private string BuildEventsDeleteQuery()
    {
        var predicate = BuildScopePredicate(null);

        var query = new StringBuilder();
        query.AppendLine("DELETE");
        query.Append("FROM ");
        query.AppendLine(_mapper.EventsTableName);
        query.AppendLine("WHERE StreamId = @streamId");
        query.Append("  AND ");
        query.AppendLine(predicate.ToString());

        return query.ToString();
    }

    /// <summary>
    /// Matches on StreamId and scope only; Dapper's QuerySingleOrDefault returns null when no row
    /// is found, which maps to false.
    /// </summary>
    private Task<bool> CheckIfStreamExists(IIdentityEntity key, IDbTransaction transaction)
    {
        var predicate = BuildScopePredicate(null);

        var parameters = new DynamicParameters();
        parameters.Add("streamId", key.Value, DbType.AnsiString);
        parameters.AddDynamicParams(predicate.Parameters);

        var query = $"select 1 from {_mapper.StreamTableName} {_mapper.StreamTableReadQueryHint} where StreamId = @streamId and {predicate}";
        var success = transaction.Connection.QuerySingleOrDefault(query, parameters, transaction: transaction);
        return Task.FromResult<bool>(success != null);
    }

    /// <summary>
    /// Inserts the head with Version, CommittedVersion and InitialVersion all 0. Columns and values
    /// come from the two predicates' dictionaries, each enumerated in the same order. They stay
    /// aligned after Union only because every column name and parameter name is distinct.
    /// </summary>
    private Task InitializeStream(IIdentityEntity entityId, string typeDiscriminator, IDbTransaction transaction)
    {
        var streamPredicate = BuildStreamModificationPredicate(entityId);
        var scopePredicate = BuildScopePredicate(null);

        var query = new StringBuilder();
        query.Append("insert into ");
        query.Append(_mapper.StreamTableName);
        query.Append("(");
        // Builds, for example, "StreamId,StreamName,OwnerUserId" paired with
        // "@streamId,@streamName,@scopeValue".
        query.Append(string.Join(",", streamPredicate.ColumnsWithParameters.Keys.Union(scopePredicate.ColumnsWithParameters.Keys)));
        query.Append(", TypeDescriptor, Version, CommittedVersion, InitialVersion)");
        query.AppendLine();
        query.Append("     values (");
        query.Append(string.Join(",", streamPredicate.ColumnsWithParameters.Values.Union(scopePredicate.ColumnsWithParameters.Values)));
        query.Append(", @typeDiscriminator");
        query.Append(", 0, 0, 0)");

        var connection = transaction.Connection;

        var parameters = new DynamicParameters();
        parameters.AddDynamicParams(streamPredicate.Parameters);
        parameters.AddDynamicParams(scopePredicate.Parameters);
        parameters.Add("typeDiscriminator", typeDiscriminator, DbType.AnsiString);

        return Task.FromResult(connection.Execute(query.ToString(), parameters, transaction: transaction));
    }

    /// <summary>
    /// No alias, because the result is used in insert and update statements on an unaliased table.
    /// </summary>
    private StreamPredicate BuildStreamModificationPredicate(IIdentityEntity entityId)
    {
        return BuildStreamModificationPredicate(null, entityId);
    }
    
    private string BuildJoinClause(string leftAlias, string rightAlias)
    {
        var columns = _mapper.RequiresScope 
            ? new [] { "StreamId", "OwnerUserId" } 
            : new [] { "StreamId" };

        var eventStreamJoinCondition = string.Join(" AND ",
            columns.Select(x => $"{leftAlias}.{x} = {rightAlias}.{x}"));
        return eventStreamJoinCondition;
    }
    
    private StreamPredicate BuildStreamQueryPredicate(string alias, IIdentityEntity entityId)
    {
        var parameters = new DynamicParameters();
        var predicate = new StreamPredicate(alias)
        {
            Parameters = parameters
        };
        var streamIdColumnName = "StreamId";
        if (!string.IsNullOrEmpty(alias))
        {
            streamIdColumnName = alias + "." + streamIdColumnName;
        }
        predicate.ColumnsWithParameters.Add(streamIdColumnName, "@streamId");
        // ToString of this predicate with alias "es" gives "es.StreamId = @streamId AND
        // es.StreamName = @streamName".
        predicate.Parameters.Add("streamId", entityId.Value);

        var streamNameColumnName = "StreamName";
        if (!string.IsNullOrEmpty(alias))
        {
            streamNameColumnName = alias + "." + streamNameColumnName;
        }
        predicate.ColumnsWithParameters.Add(streamNameColumnName, "@streamName");
        predicate.Parameters.Add("streamName", _mapper.StreamName);

        return predicate;
    }
    
    private StreamPredicate BuildStreamModificationPredicate(string alias, IIdentityEntity entityId)
    {
        var parameters = new DynamicParameters();
        var predicate = new StreamPredicate(alias)
        {
            Parameters = parameters
        };
        var streamIdColumnName = "StreamId";
        if (!string.IsNullOrEmpty(alias))
        {
            streamIdColumnName = alias + "." + streamIdColumnName;
        }
        predicate.ColumnsWithParameters.Add(streamIdColumnName, "@streamId");
        predicate.Parameters.Add("streamId", entityId.Value, DbType.AnsiString);

        var streamNameColumnName = "StreamName";
        if (!string.IsNullOrEmpty(alias))
        {
            streamNameColumnName = alias + "." + streamNameColumnName;
        }
        predicate.ColumnsWithParameters.Add(streamNameColumnName, "@streamName");
        predicate.Parameters.Add("streamName", _mapper.StreamName);

        return predicate;
    }

    private ScopePredicate BuildScopePredicate(string alias)
    {
        var predicate = new ScopePredicate(alias);
        if (!_mapper.RequiresScope)
        {
            _logger.LogDebug("No streams scope defined");
            return predicate;
        }

        // A scoped stream needs a non-empty scope value; the mapper must also accept the scope's
        // type, or InvalidOperation is thrown.
        Assert.False<InvalidOperation>(string.IsNullOrEmpty(_eventsStreamScope?.ScopeValue), "Scope required");

        if (!_mapper.IsScopeSupported(_eventsStreamScope))
        {
            throw new InvalidOperation(_eventsStreamScope?.GetType().Name + " is not supported scope");
        }

        var parameters = new DynamicParameters();
        parameters.Add("scopeValue", _eventsStreamScope.ScopeValue, DbType.AnsiString);

        var columnName = "OwnerUserId";
        if (!String.IsNullOrEmpty(alias))
        {
            columnName = alias + "." + columnName;
        }
        predicate.ColumnsWithParameters.Add(columnName, "@scopeValue");
        predicate.Parameters = parameters;

        return predicate;
    }

    /// <summary>
    /// Inserts one event row that records the command id and both versions of the append. The scope
    /// checks are repeated here because this insert does not use BuildScopePredicate.
    /// </summary>
    private Task AppendEvent(IIdentityEntity entityId, IEvent @event, long commandId, int unmutatedVersion, int mutatedVersion, IDbConnection db, IDbTransaction transaction)
    {
        var parameters = new DynamicParameters();
        var predicatedColumns = new List<string> { "StreamId" };
        parameters.Add("StreamId", entityId.Value, DbType.AnsiString);
        if (_mapper.RequiresScope)
        {
            Assert.False<InvalidOperation>(string.IsNullOrEmpty(_eventsStreamScope?.ScopeValue), "Scope value required");

            if (!_mapper.IsScopeSupported(_eventsStreamScope))
            {
                throw new InvalidOperation(_eventsStreamScope?.GetType().Name + " is not supported scope");
            }

            predicatedColumns.Add("OwnerUserId");
            parameters.Add("OwnerUserId", _eventsStreamScope.ScopeValue, DbType.AnsiString);
        }
        parameters.Add("eventId", @event.EventId);
        parameters.Add("eventName", _eventsTypes.GetEventName(@event));
        parameters.Add("eventData", _eventSerializer.Serialize(@event));
        parameters.Add("commandId", commandId);
        parameters.Add("unmutatedVersion", unmutatedVersion);
        parameters.Add("mutatedVersion", mutatedVersion);

        var query = new StringBuilder();
        query.Append("insert into ");
        query.Append(_mapper.EventsTableName);
        query.Append("(");
        query.Append(string.Join(",", predicatedColumns));
        query.Append(", EventId, EventName, Data, CommandId, StreamUnmutatedVersion, StreamMutatedVersion)");
        query.AppendLine();
        query.Append("     values (");
        // The value list is built from ParameterNames, so it lines up with the column list only
        // because parameters were added in exactly the column order above.
        query.Append(string.Join(",", parameters.ParameterNames.Select(x => "@" + x)));
        query.Append(")");

        return Task.FromResult(db.Execute(query.ToString(), parameters, transaction: transaction));
    }

    /// <summary>
    /// Moves the head from unmutatedVersion to mutatedVersion and returns the affected row count; 0
    /// means the version no longer matches or the head is missing.
    /// </summary>
    private Task<int> AcceptEvents(IIdentityEntity entityId, int unmutatedVersion, int mutatedVersion, int? committedVersion, IDbTransaction transaction)
    {
        var streamPredicate = BuildStreamModificationPredicate(entityId);
        var scopePredicate = BuildScopePredicate(null);

        var parameters = new DynamicParameters(streamPredicate.Parameters);
        parameters.AddDynamicParams(scopePredicate.Parameters);
        parameters.Add("mutatedVersion", mutatedVersion);
        parameters.Add("unmutatedVersion", unmutatedVersion);
        parameters.Add("committedVersion", committedVersion);

        var streamIdentityPredicate = BuildStreamModificationPredicate(entityId);
        // The second predicate holds the same names as the first, which are all already present,
        // so existing values are kept.
        foreach (var p in streamIdentityPredicate.Parameters.ParameterNames)
        {
            if (!parameters.ParameterNames.Contains(p))
            {
                parameters.Add(p, streamIdentityPredicate.Parameters.Get<object>(p));
            }
        }

        var query = new StringBuilder();
        query.Append("update ");
        query.AppendLine(_mapper.StreamTableName);
        query.AppendLine("set Version = @mutatedVersion");
        // A null committedVersion keeps the stored CommittedVersion; otherwise it is overwritten.
        query.AppendLine("  , CommittedVersion = CASE WHEN @committedVersion IS NULL THEN CommittedVersion ELSE @committedVersion END");
        // Sets StreamId and StreamName to the values the WHERE clause matches on, which leaves
        // them unchanged.
        foreach (var columnWithValue in streamIdentityPredicate.ColumnsWithParameters)
        {
            var column = columnWithValue.Key;
            var columnParameterName = columnWithValue.Value;
            query.Append("  , ");
            query.Append(column);
            query.Append(" = ");
            query.Append(columnParameterName);
            query.AppendLine();
        }
        query.AppendLine($"where {streamPredicate}");        
        query.AppendLine($"  and ({scopePredicate})");
        // This condition makes the update a compare-and-set: a concurrent append that already
        // moved Version makes it match no row.
        query.AppendLine("  and Version = @unmutatedVersion");
        
        return Task.FromResult(transaction.Connection.Execute(query.ToString(), parameters, transaction: transaction));
    }

    /// <summary>
    /// Holds column-to-parameter pairs and their Dapper parameters; the pairs serve both as WHERE
    /// conditions and as insert or update column lists.
    /// </summary>
    private abstract class QueryPredicate
    {
        protected QueryPredicate(string alias)
        {
            ColumnsWithParameters = new Dictionary<string, string>();
            Alias = alias;
        }

        public string Alias { get; }

        public DynamicParameters Parameters { get; set; }

        public Dictionary<string, string> ColumnsWithParameters { get; }

        public override string ToString()
        {
            // An empty predicate renders as an always-true condition so it can follow "and" in any
            // query.
            if (ColumnsWithParameters== null || ColumnsWithParameters.Count == 0)
            {
                return "1 = 1";
            }

            // For example, {StreamId: @streamId, StreamName: @streamName} renders "StreamId =
            // @streamId AND StreamName = @streamName".
            return string.Join(" AND ", ColumnsWithParameters.Select(x => x.Key + " = " + x.Value));
        }
    }

    private class StreamPredicate : QueryPredicate
    {
        public StreamPredicate(string alias) : base(alias)
        {
        }
    }

    private class ScopePredicate : QueryPredicate
    {
        public ScopePredicate(string alias) : base(alias)
        {
        }
    }

    /// <summary>
    /// Receives the head columns selected in GetAll, matched by name.
    /// </summary>
    private class StreamHead
    {
        public string TypeDescriptor { get; set; }

        public int InitialVersion { get; set; }

        public int Version { get; set; }
    }
}
