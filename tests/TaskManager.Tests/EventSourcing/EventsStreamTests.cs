/*
 * Checks EventsStream<Memo> against a named, shared in-memory SQLite database whose Streams and
 * Events tables the constructor creates. Doubles stands in for the connection factory, the JSON
 * serialiser, the event queue, the stream subscriptions and the id ranges, so only the stream's
 * own storage and checks are exercised. Event ids keep the version in the upper 32 bits and a
 * counter in the lower, which matches the range Doubles reports for each version. The tests append
 * and read back events with the stream version and entity type, and check that three kinds of bad
 * append are refused without moving the stored version.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Dapper;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json;
using TaskManager.Common;
using TaskManager.Common.DataAccess;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;
using TaskManager.EventSourcing.Queue;
using TaskManager.EventSourcing.Store;
using TaskManager.EventSourcing.StreamsSubscriptions;
using TaskManager.EventsSourcing;
using Xunit;
using Assert = Xunit.Assert;

namespace TaskManager.Tests.EventSourcing;

public class EventsStreamTests : IDisposable
{
    /// <summary>
    /// GetAll turns stored rows back into Noted through this name, which the registry built in the
    /// constructor knows.
    /// </summary>
    [EventName("noted")]
    public class Noted(string text) : DomainEvent
    {
        public string Text { get; } = text;

        /// <summary>
        /// Lets Event build ids of a chosen version and counter.
        /// </summary>
        public void SetId(long id) => EventId = id;
    }

    public class Memo : EventSourcedEntity<Memo>
    {
        public Memo() => Id = new Id<Memo>("m1");

        public override Id<Memo> Id { get; protected set; }
    }

    private class MemoMapper : EventStreamMapper<Memo>
    {
        public MemoMapper()
        {
            WithStreamTable("Streams");
            WithEventsTable("Events");
        }
    }

    private class Doubles : IDbConnectionFactory, ISerializeEvent, IDeserializeEvent, IEnqueueEventFactory, IEnqueueEvent,
        ICreateEventStreamSubscriptions, IDefineDomainEventIdsRangeForVersion
    {
        /// <summary>
        /// A new connection each call; Cache=Shared lets them all reach the tables created through
        /// _keepAlive.
        /// </summary>
        public IDbConnection Create() => new SqliteConnection(ConnectionString);
        public string Serialize(IEvent @event) => JsonConvert.SerializeObject(@event);
        public IEvent Deserialize(Type eventType, TextReader data) => (IEvent)JsonSerializer.CreateDefault().Deserialize(data, eventType);
        public IEvent Deserialize(Type eventType, string data) => (IEvent)JsonConvert.DeserializeObject(data, eventType);
        public IEnqueueEvent Create(IDbTransaction transaction) => this;
        public Task EnqueueAsync(IEvent @event) => Task.CompletedTask;
        public IEventStreamSubscriptions Create(IDbTransaction transaction, Type entityType, IEventsStreamScope streamScope) => new NoOpEventsStreamSubscriptions();
        public IEventStreamSubscriptions Create(IDbTransaction transaction, Type entityType) => new NoOpEventsStreamSubscriptions();
        /// <summary>
        /// Version 1 spans 4294967296 to 4294967296 + 2147483647; Event(1, 0) and Event(1, 1) fall
        /// inside it.
        /// </summary>
        public long MinimalEventId(int versionId) => ((long)versionId << 32);
        public long MaximalEventId(int versionId) => ((long)versionId << 32) + int.MaxValue;
    }

    /// <summary>
    /// A named in-memory SQLite database lives only while some connection to it is open.
    /// </summary>
    private const string ConnectionString = "Data Source=events-stream-tests;Mode=Memory;Cache=Shared";
    /// <summary>
    /// Held open for the test's life so the tables and rows survive between the stream's own short
    /// connections.
    /// </summary>
    private readonly SqliteConnection _keepAlive = new(ConnectionString);
    private readonly EventsStream<Memo> _stream;

    public EventsStreamTests()
    {
        _keepAlive.Open();
        _keepAlive.Execute(
            "create table Streams (StreamId text, StreamName text, TypeDescriptor text, Version int, CommittedVersion int, InitialVersion int);" +
            "create table Events (StreamId text, EventId integer, EventName text, Data text, CommandId integer, StreamUnmutatedVersion int, StreamMutatedVersion int);");
        var doubles = new Doubles();
        _stream = new EventsStream<Memo>(doubles, doubles, doubles, new MemoMapper(), null, NullLoggerFactory.Instance, doubles, doubles, doubles,
            EventsTypesRegistryBuilder.Build([typeof(Noted)], _ => { }), NoopStoredEventsTracker.Instance);
    }

    /// <summary>
    /// Closing this connection lets the in-memory database go once nothing else holds it, so the
    /// next test's create table statements start on an empty database.
    /// </summary>
    public void Dispose() => _keepAlive.Dispose();

    private static Noted Event(int version, int counter, string text)
    {
        var e = new Noted(text);
        // For example version 2, counter 0 gives 2 << 32 = 8589934592.
        e.SetId(((long)version << 32) + counter);
        return e;
    }

    [Fact]
    public async Task AppendedEvents_AreReadBack_WithTheStreamVersionAndType()
    {
        var memo = new Memo();
        // Going by these calls, the numbers after the events are the version expected in store,
        // the new version and a command id: 0 to 1 with two events, then 1 to 2 with one.
        await _stream.Append(memo, [Event(1, 0, "a"), Event(1, 1, "b")], 0, 1, 7);
        await _stream.Append(memo, [Event(2, 0, "c")], 1, 2, 8);

        var (version, events, type) = await _stream.GetAll(memo.Id);

        // The last append moved the stream to 2.
        Assert.Equal(2, version);
        Assert.Equal(typeof(Memo), type);
        Assert.Equal(["a", "b", "c"], events.Cast<Noted>().Select(x => x.Text));
    }

    [Fact]
    public async Task Append_AgainstAMovedVersionWithoutEventsOrWithForeignIds_IsRefused()
    {
        var memo = new Memo();
        await _stream.Append(memo, [Event(1, 0, "a")], 0, 1, 1);

        // Expects version 0 while the stream already stands at 1.
        await Assert.ThrowsAsync<EventStreamVersionChanged>(() => _stream.Append(memo, [Event(1, 1, "b")], 0, 1, 2));
        // Moves from 1 to 2 with no events.
        await Assert.ThrowsAsync<CannotChangeVersionWithoutEvents>(() => _stream.Append(memo, [], 1, 2, 3));
        // Moving to version 2 allows ids from 2 << 32 up to (2 << 32) + int.MaxValue, but 3 << 32
        // is above that.
        await Assert.ThrowsAsync<EventIdOutOfRange>(() => _stream.Append(memo, [Event(3, 0, "c")], 1, 2, 4));
        // After all three refusals the stored version is still the one set by the first append.
        Assert.Equal(1, _stream.GetStreamVersion(memo.Id));
    }
}
