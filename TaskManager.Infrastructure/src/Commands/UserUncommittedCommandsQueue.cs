/*
 * Reads, for one user, the oldest group of commands that have run but are not yet committed or
 * removed, with the events each command produced, and returns them as a CommandsBatch. Subclasses
 * supply the table names, a read hint, a limit-clause format and Dequeue, so one SQL text can
 * serve different databases. Peek runs a single query whose rows come sorted by command, stream
 * name, stream id and event, and folds them in one pass into CommandDto objects that each hold one
 * CommandEventsStream per stream id. StreamNameComparer orders those streams by the registration
 * order of the event stream mappers.
 */
using System.Data;
using System.Data.Common;
using Dapper;
using TaskManager.Application;
using TaskManager.Common;
using TaskManager.Common.DataAccess;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Commands;
using TaskManager.EventSourcing.Store;
using TaskManager.EventsSourcing;

namespace TaskManager.Infrastructure.Commands;

public abstract class UserUncommittedCommandsQueue<T> : IUncommittedCommandsQueue
{
    /// <summary>
    /// Static in a generic class, so each closed type T keeps one copy, built from whichever
    /// instance first calls GetPeekCommandText and reused by all later instances.
    /// </summary>
    private static string PeekCommandText;

    private readonly IDeserializeEvent _deserializeEvent;
    private readonly IEventStreamMappersRegistry _eventStreamMappers;
    private readonly EventsTypesRegistry _eventsTypes;
    /// <summary>
    /// Cached like PeekCommandText, once per closed type T, from the mappers of the first instance
    /// that asks.
    /// </summary>
    private static StreamNameComparer StreamNamesComparer;

    protected readonly UserProfile UserProfile;
    protected readonly IDbConnectionFactory DbConnectionFactory;

    protected abstract string
        CommandsTableName { get; }

    protected abstract string ReadQueryHint { get; }
    protected abstract string EventsTableName { get; }
    protected abstract string EventsStreamTableName { get; }
    /// <summary>
    /// Formatted with a row count as argument 0 and placed after the inner queries; for example, a
    /// format of "LIMIT {0}" yields "LIMIT 2" and "LIMIT 1".
    /// </summary>
    protected abstract string LimitClauseFormat { get; }

    public abstract void Dequeue(CommandsBatch commandsBatch);

    protected UserUncommittedCommandsQueue(UserProfile userProfile, IDbConnectionFactory dbConnectionFactory,
        IEventStreamMappersRegistry eventStreamMappers, EventsTypesRegistry eventsTypes,
        IDeserializeEvent deserializeEvent)
    {
        UserProfile = userProfile;
        DbConnectionFactory = dbConnectionFactory;
        _eventStreamMappers = eventStreamMappers;
        _eventsTypes = eventsTypes;
        _deserializeEvent = deserializeEvent;
    }

    /// <summary>
    /// Returns null when the user has no pending executed command. Otherwise it returns every
    /// command in the oldest group's first run, in id order, including commands that produced no
    /// events.
    /// </summary>
    public CommandsBatch Peek()
    {
        CommandGroupId? groupId = null;

        var commands = new List<ICommand>();

        using (var connection = DbConnectionFactory.Create())
        {
            var parameters = new DynamicParameters();
            parameters.Add("userId", UserProfile.UserId.Value, DbType.AnsiString);

            // Columns are read by ordinal: 0 command id, 1 source id, 2 device id, 3 attempt id, 4
            // group id, 5 stream name, 6 type descriptor, 7 stream id, 8 event name, 9 event data,
            // 10 and 11 the stream versions. Reordering the SELECT list breaks these reads.
            using (var iterator = connection.ExecuteReader(GetPeekCommandText(), parameters))
            {
                CommandDto command = null;
                var events = new List<IEvent>();

                // This is the state of the stream being collected. It is flushed into the current
                // command when the command, stream name or stream id changes, and once more after
                // the last row.
                string lastStreamName = null;

                string lastTypeDescriptor = null;
                string lastStreamId = null;
                int lastMinVersion = int.MaxValue;
                int lastMaxVersion = 0;

                IMapEventStream mapper = null;

                while (iterator.Read())
                {
                    var commandGroupId = CommandGroupId.Parse(iterator.GetString(4));

                    // The query selects a single group, so a second group id in the result is
                    // treated as bad data and is not split into a second batch.
                    if (groupId != null)
                    {
                        if (commandGroupId != groupId.Value)
                        {
                            throw new InvalidOperationException("Commands are not from same group id");
                        }
                    }

                    groupId = commandGroupId;

                    var commandId = iterator.GetInt64(0);

                    // Rows of one command are adjacent because of ORDER BY cq.Id. On the first row
                    // command is null, so the comparison is true and a command is created.
                    if (commandId != command?.CommandId)
                    {
                        if (command != null && lastStreamName != null && events.Any())
                        {
                            command.AddEventsStream(new CommandEventsStream(mapper.CreateStreamId(lastStreamId),
                                lastTypeDescriptor, lastStreamName, events, lastMinVersion, lastMaxVersion));

                            events = new List<IEvent>();
                        }

                        // A null device column becomes DeviceId.Unknown. Every command in the
                        // batch shares the one group id checked above.
                        command = new CommandDto(
                            sourceId: iterator.GetString(1),
                            deviceId: iterator.IsDBNull(2) ? DeviceId.Unknown : new DeviceId(iterator.GetString(2)),
                            commandId: commandId,
                            attemptId: iterator.GetInt32(3),
                            groupId: groupId.Value,
                            streamNameComparer: GetStreamNameComparer());

                        commands.Add(command);

                        // Resets the per-stream state so that nothing from the previous command
                        // carries into the new one.
                        lastStreamName = null;
                        lastStreamId = null;
                        lastMinVersion = int.MaxValue;
                        lastMaxVersion = 0;
                        lastTypeDescriptor = null;
                        mapper = null;
                    }

                    // Both event joins are LEFT joins, so a command without events yields one row
                    // with a null stream name and id, and it gets no streams.
                    var eventStreamName = iterator.IsDBNull(5) ? null : iterator.GetString(5);
                    var eventStreamId = iterator.IsDBNull(7) ? null : iterator.GetString(7);

                    if (eventStreamName != null)
                    {
                        // A new stream name closes the stream collected so far and looks up the
                        // mapper registered for that name.
                        if (eventStreamName != lastStreamName)
                        {
                            if (lastStreamName != null && events.Any())
                            {
                                command.AddEventsStream(new CommandEventsStream(mapper.CreateStreamId(lastStreamId),
                                    lastTypeDescriptor, lastStreamName, events, lastMinVersion, lastMaxVersion));
                                events = new List<IEvent>();
                            }

                            lastStreamName = eventStreamName;
                            // Clearing the id forces the stream-id block below to open a stream
                            // for this row.
                            lastStreamId = null;
                            lastMinVersion = int.MaxValue;
                            lastMaxVersion = 0;

                            lastTypeDescriptor = eventStreamName;
                            mapper = _eventStreamMappers.GetByName(eventStreamName);
                        }

                        // A different stream id under the same name also closes the previous
                        // stream, so one command can hold several streams of one kind.
                        if (eventStreamId != lastStreamId)
                        {
                            if (lastStreamId != null && events.Any())
                            {
                                command.AddEventsStream(new CommandEventsStream(mapper.CreateStreamId(lastStreamId),
                                    lastTypeDescriptor, lastStreamName, events, lastMinVersion, lastMaxVersion));
                                events = new List<IEvent>();
                            }

                            lastStreamId = eventStreamId;
                            lastMinVersion = int.MaxValue;
                            lastMaxVersion = 0;

                            lastTypeDescriptor = eventStreamName;
                            // Mappers with derived types take the descriptor from column 6; for
                            // the others the stream name serves as the descriptor.
                            if (mapper.HasDerivedTypesMapped)
                            {
                                lastTypeDescriptor = iterator.GetString(6);
                            }
                        }

                        // Keeps the lowest unmutated and the highest mutated version across the
                        // stream's events. For example, events with versions (3,4) and (4,5) give
                        // the range 3 to 5.
                        var eventUnmutatedVersion = iterator.GetInt32(10);
                        var eventMutatedVersion = iterator.GetInt32(11);
                        if (eventUnmutatedVersion < lastMinVersion)
                        {
                            lastMinVersion = eventUnmutatedVersion;
                        }

                        if (eventMutatedVersion > lastMaxVersion)
                        {
                            lastMaxVersion = eventMutatedVersion;
                        }

                        // Streams the event data column as text from the underlying DbDataReader
                        // rather than loading it as a string. The casts require Dapper's wrapped
                        // reader over a DbDataReader and throw InvalidCastException otherwise.
                        using (var reader = ((DbDataReader)((IWrappedDataReader)iterator).Reader).GetTextReader(9))
                        {
                            var eventEncoding = iterator.IsDBNull(8) ? null : iterator.GetString(8);

                            // The event name column picks the CLR type to deserialize into; a null
                            // name is passed on as null.
                            var eventType = _eventsTypes.GetEventType(eventEncoding);
                            var @event = _deserializeEvent.Deserialize(eventType, reader);

                            events.Add(@event);
                        }
                    }
                    else if (eventStreamId != null)
                    {
                        // A stream id with no stream name means the events-stream join found no
                        // row for the event's stream.
                        throw new InvalidOperationException(
                            "Event stream data mismatch - streamId present without stream name");
                    }
                }

                // Flushes the stream still pending after the last row, since no later change of
                // command or stream would flush it.
                if (command != null && lastStreamName != null && lastStreamId != null && events.Any())
                {
                    command.AddEventsStream(new CommandEventsStream(mapper.CreateStreamId(lastStreamId),
                        lastTypeDescriptor, lastStreamName, events, lastMinVersion, lastMaxVersion));
                }
            }
        }

        // No row was read, so there is no group and no batch.
        if (!groupId.HasValue)
        {
            return null;
        }

        var commandsBatch = new CommandsBatch(groupId.Value.Value, commands);

        return commandsBatch;
    }

    /// <summary>
    /// Builds the SQL once per closed type. The innermost query keeps each group's first pending
    /// command id and takes the two lowest of these. LEAD turns the second one into the MaxId of
    /// the first, and the outer join keeps the first group's commands from MinId up to, but not
    /// including, MaxId. For example, pending ids 1(A), 2(A), 3(B), 4(A) give MinId 1 and MaxId 3,
    /// so the batch is commands 1 and 2 and excludes 4. When only one group is pending, MaxId is
    /// null and all of its commands qualify.
    /// </summary>
    private string GetPeekCommandText()
    {
        return PeekCommandText ??= $"""

                                    SELECT
                                    	cq.Id as CommandId,
                                    	cq.SourceId as SourceId,
                                    	cq.SourceDeviceId as SourceDeviceId,
                                    	cq.AttemptId,
                                    	cq.GroupId,
                                    	es.StreamName,
                                    	es.TypeDescriptor,
                                    	e.StreamId,
                                    	e.EventName,
                                    	e.Data as EventData,
                                    	e.StreamUnmutatedVersion,
                                    	e.StreamMutatedVersion	
                                    FROM
                                    	{CommandsTableName} cq {ReadQueryHint}
                                    JOIN
                                      (SELECT
                                        	GroupId,
                                        	Id AS MinId,
                                        	LEAD(Id) OVER(ORDER BY id) AS MaxId
                                       FROM
                                         (SELECT tmp1.Id,
                                                 tmp1.GroupId
                                          FROM
                                            (SELECT cq1.Id,
                                                    cq1.GroupId,
                                                    ROW_NUMBER() OVER(PARTITION BY cq1.GroupId ORDER BY cq1.Id ASC) AS rowNo
                                             FROM {CommandsTableName} cq1 {ReadQueryHint}
                                    		 WHERE
                                    			cq1.UserId = @userId
                                    			AND cq1.ExecutedAt IS NOT NULL
                                    			AND cq1.CommittedAt IS NULL
                                    			AND cq1.RemovedAt IS NULL
                                    		 ) tmp1
                                          WHERE rowNo = 1
                                          ORDER BY tmp1.Id
                                          {string.Format(LimitClauseFormat, "2")}) t2
                                       ORDER BY id ASC
                                       {string.Format(LimitClauseFormat, "1")}) 
                                       tmp2 ON
                                        cq.UserId = @userId
                                    	AND cq.ExecutedAt IS NOT NULL
                                    	AND cq.CommittedAt IS NULL
                                    	AND cq.RemovedAt IS NULL
                                    	AND cq.groupId = tmp2.groupId
                                    	AND cq.id >= tmp2.minId
                                    	AND (tmp2.maxId IS NULL OR cq.id < tmp2.maxId)
                                    LEFT JOIN {EventsTableName} e {ReadQueryHint} ON e.CommandId = cq.Id and e.OwnerUserId = cq.UserId
                                    LEFT JOIN {EventsStreamTableName} es {ReadQueryHint} ON es.StreamId = e.StreamId and es.OwnerUserId = e.OwnerUserId
                                    ORDER BY cq.Id ASC, es.StreamName ASC, es.StreamId ASC, e.EventId 

                                    """;
    }

    /// <summary>
    /// Built from the mappers' registration order; the constructor's Dictionary.Add throws if two
    /// mappers share a stream name.
    /// </summary>
    private StreamNameComparer GetStreamNameComparer()
    {
        return StreamNamesComparer ??= new StreamNameComparer(_eventStreamMappers.GetAll());
    }

    /// <summary>
    /// An ICommand rebuilt from query rows. Its streams are kept sorted by StreamNameComparer, so
    /// ProducedEvents lists them in mapper order rather than insertion order.
    /// </summary>
    private class CommandDto : ICommand
    {
        private readonly SortedList<string, CommandEventsStream>
            _producedEvents;

        public string SourceId { get; }
        public long CommandId { get; }
        public int AttemptId { get; }

        public IEnumerable<CommandEventsStream> ProducedEvents
        {
            get { return _producedEvents.Values; }
        }

        public CommandGroupId GroupId { get; }
        public DeviceId SourceDeviceId { get; }

        public CommandDto(string sourceId, DeviceId deviceId, long commandId, int attemptId, CommandGroupId groupId,
            IComparer<string> streamNameComparer)
        {
            SourceId = sourceId;
            SourceDeviceId = deviceId;
            CommandId = commandId;
            AttemptId = attemptId;
            GroupId = groupId;
            _producedEvents = new SortedList<string, CommandEventsStream>(streamNameComparer);
        }

        public void AddEventsStream(CommandEventsStream value)
        {
            _producedEvents.Add(value.StreamName, value);
        }
    }

    /// <summary>
    /// Ranks stream names by the position of their mapper in GetAll. A name with no mapper makes
    /// Compare throw KeyNotFoundException.
    /// </summary>
    private class StreamNameComparer : IComparer<string>
    {
        private readonly Dictionary<string, int>
            _mappersWithOrder;

        public StreamNameComparer(IEnumerable<IMapEventStream> mappers)
        {
            _mappersWithOrder = new Dictionary<string, int>();

            var order = 0;
            foreach (var mapper in mappers)
            {
                _mappersWithOrder.Add(mapper.StreamName, order++);
            }
        }

        public int Compare(string x, string y)
        {
            var xOrder = _mappersWithOrder[x];
            var yOrder = _mappersWithOrder[y];

            // The same rank returns -1 rather than 0, so the comparer never reports two names as
            // equal. This is what lets the SortedList in CommandDto accept several streams with
            // one name without a duplicate-key error.
            if (xOrder == yOrder)
            {
                return -1;
            }

            var result = xOrder.CompareTo(yOrder);

            return result == 0 ? -1 : result;
        }
    }
}
