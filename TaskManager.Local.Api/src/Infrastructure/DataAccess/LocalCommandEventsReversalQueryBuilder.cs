/*
 * Builds the SQLite statements that undo the events written by a set of commands and then runs
 * them. The overridden names and Build* hooks supply the table names and SQL fragments to the
 * inherited builder. BuildQuery receives the assembled reversal SQL and pairs it with two cached
 * batches: one creates a temp table of command ids and one inserts into it. The nested query
 * object runs them in a fixed order on one connection and transaction: create the temp table,
 * insert every command id, then run the reversal with the current user's id. Each returned stream
 * key becomes a typed id, grouped by entity type.
 */
using System.Data;
using System.Text;
using Dapper;
using TaskManager.Application;
using TaskManager.Common;
using TaskManager.EventSourcing.Commands;
using TaskManager.EventSourcing.Store;
using TaskManager.Infrastructure.Commands;
using TaskManager.Infrastructure.Sql;

namespace TaskManager.Local.Api.Infrastructure.DataAccess;

public class LocalCommandEventsReversalQueryBuilder : CommandEventsReversalQueryBuilder
{
    // Caching the query texts here is possible because there is only one instance of the database (sqlite) accessible
    // and it's schema cannot be permanently changed during the application session
    private static string TempTableInitializationQuery;
    /// <summary>
    /// Static, so every instance shares both texts. They depend only on constant table names, so
    /// the first build serves every later call.
    /// </summary>
    private static string FillTempTableQuery;
    private readonly UserProfile _userProfile;

    public LocalCommandEventsReversalQueryBuilder(UserProfile userProfile,
        IEnumerable<IMapEventStream> mappers)
        : base(mappers)
    {
        _userProfile = userProfile;
    }

    protected override string IsNullFunctionName => "IFNULL";

    protected override string AffectedStreamsTableName => "_affectedStreams";

    /// <summary>
    /// Created as a TEMP table by BuildCreateCommandsTempTableBatch and joined to events by
    /// CommandId in BuildDeleteCommandEvents.
    /// </summary>
    protected override string CommandsTableName => "_commands";

    protected override string EventsTableName => "events";

    protected override string StreamTableName => "events_streams";

    protected override ICommandsEventsReversalQuery BuildQuery(string query,
        IEnumerable<ICommand> commands)
    {
        if (TempTableInitializationQuery == null)
        {
            // Built only on the first call, while the field is still null.
            TempTableInitializationQuery = BuildCreateCommandsTempTableBatch();
        }

        if (FillTempTableQuery == null)
        {
            FillTempTableQuery = BuildFillCommandsTempTableBatch();
        }

        return new LocalCommandsEventsReversalQuery(TempTableInitializationQuery,
            FillTempTableQuery,
            query,
            commands,
            _userProfile,
            StreamTypes);
    }

    /// <summary>
    /// The DROP comes first so that a _commands table left on the same connection by an earlier run
    /// is replaced instead of making CREATE fail. Id is the primary key, so two commands with the
    /// same CommandId make the fill step fail.
    /// </summary>
    private string BuildCreateCommandsTempTableBatch()
    {
        var builder = new StringBuilder();
        builder.Append("DROP TABLE IF EXISTS ");
        builder.Append(CommandsTableName);
        builder.AppendLine(";");
        builder.Append("CREATE TEMP TABLE ");
        builder.Append(CommandsTableName);
        builder.AppendLine(" (");
        builder.AppendLine("    Id BIGINT PRIMARY KEY");
        builder.AppendLine(");");
        return builder.ToString();
    }

    private string BuildFillCommandsTempTableBatch()
    {
        // A single-row insert. Execute calls it with a list of parameter objects, so Dapper runs
        // it once per command.
        return $"INSERT INTO {CommandsTableName}(Id) VALUES(@CommandId)";
    }

    /// <summary>
    /// Each affected stream gets a row holding the version to restore in UnmutatedVersion.
    /// BuildUpdateAffectedStreams reads that column back by StreamId.
    /// </summary>
    protected override void BuildAffectedStreamTempTable(StringBuilder stringBuilder)
    {
        stringBuilder.Append("DROP TABLE IF EXISTS ");
        stringBuilder.Append(AffectedStreamsTableName);
        stringBuilder.AppendLine(";");
        stringBuilder.Append("CREATE TEMP TABLE  ");
        stringBuilder.Append(AffectedStreamsTableName);
        stringBuilder.AppendLine(" (");
        // It's important that collations for these fields match DefaultSqliteModelExtensionClientStandard configuration
        // Fails otherwise
        stringBuilder.AppendLine("    StreamName TEXT COLLATE BINARY,");
        stringBuilder.AppendLine("    StreamId TEXT COLLATE BINARY,");
        stringBuilder.AppendLine("    UnmutatedVersion INT");
        stringBuilder.AppendLine(");");
    }

    /// <summary>
    /// Deletes an events row when the correlated subquery finds a row with the same StreamId and
    /// EventId whose CommandId is in _commands. For example, the event (S1, E5) written by command
    /// 42 is removed once 42 is in _commands. The scope filter is applied twice: with alias e
    /// inside the subquery, and unaliased on the outer rows.
    /// </summary>
    protected override void BuildDeleteCommandEvents(StringBuilder stringBuilder)
    {
        stringBuilder.AppendLine("DELETE");
        stringBuilder.Append("FROM ");
        stringBuilder.AppendLine(EventsTableName);
        stringBuilder.AppendLine("WHERE Exists(");
        stringBuilder.AppendLine("  SELECT 1");
        stringBuilder.Append("  FROM ");
        stringBuilder.Append(EventsTableName);
        stringBuilder.AppendLine(" e");
        stringBuilder.Append("   JOIN ");
        stringBuilder.Append(CommandsTableName);
        stringBuilder.AppendLine(" c ON e.CommandId = c.Id");
        stringBuilder.Append("  WHERE ");
        AppendScopeFilter(stringBuilder, "e");
        stringBuilder.Append("  AND e.StreamId");
        stringBuilder.Append(" = ");
        stringBuilder.Append(EventsTableName);
        stringBuilder.AppendLine(".StreamId");
        stringBuilder.Append("  AND e.EventId");
        stringBuilder.Append(" = ");
        stringBuilder.Append(EventsTableName);
        stringBuilder.AppendLine(".EventId");
        stringBuilder.AppendLine(")");
        // This AND belongs to the outer WHERE, after the EXISTS has been closed.
        stringBuilder.Append("  AND (");
        AppendScopeFilter(stringBuilder, null);
        stringBuilder.AppendLine(");");
    }

    /// <summary>
    /// Resets each stream's Version to the UnmutatedVersion stored for the same StreamId. For
    /// example, a stream at version 7 with UnmutatedVersion 4 goes back to 4. The EXISTS limits the
    /// update to streams listed in _affectedStreams. Without it, the scalar subquery would set
    /// Version to NULL on every other stream in scope.
    /// </summary>
    protected override void BuildUpdateAffectedStreams(StringBuilder stringBuilder)
    {
        stringBuilder.Append("UPDATE ");
        stringBuilder.AppendLine(StreamTableName);
        stringBuilder.AppendLine("SET Version = (");
        stringBuilder.AppendLine("  SELECT UnmutatedVersion");
        stringBuilder.Append("  FROM ");
        stringBuilder.Append(AffectedStreamsTableName);
        stringBuilder.AppendLine("  ass");
        stringBuilder.Append("  WHERE ass.StreamId");
        stringBuilder.Append(" = ");
        stringBuilder.Append(StreamTableName);
        stringBuilder.AppendLine(".StreamId");
        stringBuilder.AppendLine(")");
        stringBuilder.AppendLine("WHERE Exists(");
        stringBuilder.AppendLine("  SELECT UnmutatedVersion");
        stringBuilder.Append("  FROM ");
        stringBuilder.Append(AffectedStreamsTableName);
        stringBuilder.AppendLine("  ac");
        stringBuilder.Append("  WHERE ac.StreamId");
        stringBuilder.Append(" = ");
        stringBuilder.Append(StreamTableName);
        stringBuilder.AppendLine(".StreamId");
        stringBuilder.AppendLine(")");
        stringBuilder.Append("AND (");
        AppendScopeFilter(stringBuilder, null);
        stringBuilder.AppendLine(");");
    }

    /// <summary>
    /// Holds the three SQL texts plus the inputs needed to bind them. Execute runs them, and
    /// GetSqlText renders them.
    /// </summary>
    private class LocalCommandsEventsReversalQuery : ICommandsEventsReversalQuery, IProvideSqlText
    {
        private readonly string _commandsTableInitializationQuery;
        private readonly string _fillCommandsQuery;
        private readonly string _query;
        private readonly IEnumerable<ICommand> _commands;
        private readonly UserProfile _userProfile;
        private readonly IDictionary<string, Type> _streamTypes;

        public LocalCommandsEventsReversalQuery(string commandsTableInitializationQuery,
            string fillCommandsQuery,
            string query,
            IEnumerable<ICommand> commands,
            UserProfile userProfile,
            IDictionary<string, Type> streamTypes)
        {
            _commandsTableInitializationQuery = commandsTableInitializationQuery;
            _fillCommandsQuery = fillCommandsQuery;
            _query = query;
            _commands = commands;
            _userProfile = userProfile;
            _streamTypes = streamTypes;
        }

        /// <summary>
        /// Returns affected stream ids keyed by entity type. The result is empty when there are no
        /// commands or when the reversal returns no rows.
        /// </summary>
        public IDictionary<Type, ICollection<IIdentityEntity>> Execute(IDbConnection db, IDbTransaction transaction)
        {
            var affectedStreamsMap = new Dictionary<Type, ICollection<IIdentityEntity>>();

            // Do nothing if commands list is empty, because empty list for query execution treated as null
            if (!_commands.Any())
            {
                return affectedStreamsMap;
            }

            // Fill temp DB table with event commands ids
            db.Execute(_commandsTableInitializationQuery, transaction: transaction);
            db.Execute(_fillCommandsQuery,
                _commands.Select(x => new { x.CommandId }).ToList(),
                transaction);

            // Execute reversal query
            var param = new { userId = _userProfile.UserId.Value };
            // Dapper builds each row into an AffectedStreamKey through its (streamName, streamId)
            // constructor, so the result needs StreamName and StreamId columns.
            var affectedStreamKeys = db.Query<AffectedStreamKey>(_query, param, transaction)
                .ToList();
            foreach (var affectedStreamKey in affectedStreamKeys)
            {
                // The StreamName must be a key of StreamTypes. An unknown name throws
                // KeyNotFoundException and ends the loop.
                Type entityType = _streamTypes[affectedStreamKey.StreamName];
                Type entityIdType = GetStreamIdType(entityType);
                if (!affectedStreamsMap.ContainsKey(entityType))
                {
                    affectedStreamsMap.Add(entityType, new List<IIdentityEntity>());
                }

                // Duplicates are not removed, so a stream key returned twice is added twice to its
                // entity's list.
                affectedStreamsMap[entityType]
                    .Add(CreateStreamId(entityIdType, affectedStreamKey.StreamId));
            }

            return affectedStreamsMap;
        }

        private Type GetStreamIdType(Type entityType)
        {
            // Closes Id<> over the entity type: an entity type T gives Id<T>.
            return typeof(Id<>).MakeGenericType(entityType);
        }

        private IIdentityEntity CreateStreamId(Type idType, string value)
        {
            // The id type needs a public constructor that takes one string, or Activator throws.
            return (IIdentityEntity)Activator.CreateInstance(idType, value);
        }

        private class AffectedStreamKey
        {
            public string StreamName;
            public string StreamId;

            public AffectedStreamKey(string streamName, string streamId)
            {
                StreamName = streamName;
                StreamId = streamId;
            }
        }

        public string GetSqlText()
        {
            var builder = new StringBuilder();
            builder.AppendLine(_commandsTableInitializationQuery);
            builder.AppendLine(_fillCommandsQuery);
            builder.AppendLine(_query);
            return builder.ToString();
        }
    }
}
