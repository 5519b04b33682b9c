/*
 * Loads one user's committed stream heads from the streams table and turns them into per-mapper
 * LocalStreamState values inside a LocalStreamsState. One ordered query returns rows grouped by
 * stream name and then by partition id. The reader loop closes a partition when the id changes and
 * a stream when the name changes, and it stamps each closed partition with a calculator created
 * for that partition. Mappers with no rows get a shared empty state. Subclasses supply the table
 * name and an optional hint, and the query text is cached per instance while column ordinals sit
 * in a static shared by all instances.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using TaskManager.Common;
using TaskManager.Common.DataAccess;
using TaskManager.Common.Exceptions;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Store;

namespace TaskManager.Infrastructure.Synchronization.Phases.FetchRemoteChanges.LocalStreams
{
    public abstract class CommittedEventsStreamHeadsRepository : ICommittedStreamsStateRepository
    {
        /// <summary>
        /// Shared by every mapper with no rows and by every call, so its contents must not be
        /// changed; it holds one partition with id 1 and no heads.
        /// </summary>
        private static readonly LocalStreamState StreamEmptyState = new LocalStreamState(new StreamHeadsPartition[]
        {
            new StreamHeadsPartition(
                partitionId: 1,
                partitionStamp: "d41d8cd98f00b204e9800998ecf8427e", // stamp of merging an empty collection of 0-0 range md5 stream partition stamps
                streamHeads: new StreamHead[0])
        });

        /// <summary>
        /// The query text and the mapper lookup belong to each instance. The query text is built
        /// on first use and reused by later calls on the same instance.
        /// </summary>
        private volatile string _queryText;
        /// <summary>
        /// Keyed by StreamName; ToDictionary in the constructor throws if two mappers share a
        /// stream name.
        /// </summary>
        private IReadOnlyDictionary<string, IMapEventStream> _mappersByStreamName;

        private readonly IDbConnectionFactory _dbConnectionFactory;
        private readonly ICreateStreamHeadPartitionStampCalculator _partitionStampCalculatorFactory;
        /// <summary>
        /// Used both in the SQL partition numbering and as the size handed back in
        /// LocalStreamsState, so both sides agree on partition boundaries.
        /// </summary>
        private const int PartitionSize = 25;

        protected CommittedEventsStreamHeadsRepository(
            IDbConnectionFactory dbConnectionFactory,
            ICreateStreamHeadPartitionStampCalculator partitionStampCalculatorFactory,
            IEnumerable<IMapEventStream> mappers)
        {
            _dbConnectionFactory = dbConnectionFactory;
            _partitionStampCalculatorFactory = partitionStampCalculatorFactory;
            // Each instance keeps the mappers passed to its own constructor.
            _mappersByStreamName = new ReadOnlyDictionary<string, IMapEventStream>(mappers.ToDictionary(x => x.StreamName, x => x));
        }

        public LocalStreamsState Get(Id<User> userId)
        {
            // Throws ArgumentRequired for an unspecified user id before any connection is opened.
            Assert.True<ArgumentRequired>(Id.IsSpecified(userId), nameof(userId));

            using (var connection = CreateDbConnection())
            {
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = BuildQueryText();
                    command.Parameters.Add(CreateUserIdParameter(command, userId));
                    connection.Open();
                    // existingStreamMappers records the names that produced state, so the final
                    // loop can fill the remaining mappers with the empty state.
                    var stateDictionary = new Dictionary<IMapEventStream, LocalStreamState>();
                    var existingStreamMappers = new HashSet<string>();
                    using (var reader = command.ExecuteReader())
                    {
                        // State for the stream and partition being read; null and 0 mean nothing
                        // is open yet, which the first row relies on.
                        string currentStreamName = null;
                        IMapEventStream currentStreamMapper = null;
                        var currentPartitionDbId = 0;
                        List<StreamHeadsPartition> headPartitions = null;
                        List<StreamHead> partitionStreamHeads = null;
                        ICalculateStreamHeadPartitionStamp partitionStampCalculator = null;
                        // The finally disposes whichever calculator is still open, including when
                        // reading or mapping throws.
                        try
                        {
                            var ordinals = CommittedEventsStreamHeadsRepository.Ordinals.Get(reader);
                            while (reader.Read())
                            {
                                var streamId = reader.GetString(ordinals.StreamId);
                                var streamName = reader.GetString(ordinals.StreamName);
                                var streamTypeDescriptor = reader.GetString(ordinals.TypeDescriptor);
                                var partitionDbId = reader.GetInt32(ordinals.PartitionId);
                                // A null committed version is read as 0.
                                var streamVersion = reader.IsDBNull(ordinals.CommittedVersion) ? 0 : reader.GetInt32(ordinals.CommittedVersion);

                                // Relies on ORDER BY StreamName: each name forms one contiguous
                                // run, so a stream is closed exactly once and each mapper is added
                                // to stateDictionary once, where a second Add would throw.
                                if (streamName != currentStreamName)
                                {
                                    // Closes the previous stream's last partition; its stamp is
                                    // read before the calculator is replaced.
                                    if (headPartitions != null)
                                    {
                                        var partitionStamp = partitionStampCalculator.Stamp;
                                        headPartitions.Add(new StreamHeadsPartition(currentPartitionDbId, partitionStamp, new ReadOnlyCollection<StreamHead>(partitionStreamHeads)));
                                    }

                                    // A stream name without a mapper produces no state entry; its
                                    // rows only drive the grouping.
                                    if (currentStreamName != null && currentStreamMapper != null)
                                    {
                                        var streamState = new LocalStreamState(new ReadOnlyCollection<StreamHeadsPartition>(headPartitions));
                                        stateDictionary.Add(currentStreamMapper, streamState);
                                        existingStreamMappers.Add(currentStreamName);
                                    }

                                    currentStreamName = streamName;
                                    if (!_mappersByStreamName.TryGetValue(streamName, out currentStreamMapper))
                                        currentStreamMapper = null;

                                    headPartitions = new List<StreamHeadsPartition>();
                                    // Resetting to 0 forces the partition check below to open a
                                    // new partition on this row, since query partition ids start
                                    // at 1.
                                    currentPartitionDbId = 0;
                                    partitionStreamHeads = null;
                                    if (partitionStampCalculator != null)
                                        partitionStampCalculator.Dispose();
                                    partitionStampCalculator = CreatePartitionStampCalculator();
                                }

                                // Example: for rows with partition ids 1, 1, 2 in one stream, the
                                // third row closes partition 1 with the stamp of its two heads and
                                // starts partition 2 with a fresh calculator.
                                if (partitionDbId != currentPartitionDbId)
                                {
                                    // Null on a stream's first row, so nothing is closed then.
                                    if (partitionStreamHeads != null)
                                    {
                                        var partitionStamp = partitionStampCalculator.Stamp;
                                        headPartitions.Add(new StreamHeadsPartition(
                                            currentPartitionDbId,
                                            partitionStamp,
                                            new ReadOnlyCollection<StreamHead>(partitionStreamHeads)));
                                    }

                                    currentPartitionDbId = partitionDbId;
                                    partitionStreamHeads = new List<StreamHead>();
                                    if (partitionStampCalculator != null)
                                        partitionStampCalculator.Dispose();
                                    partitionStampCalculator = CreatePartitionStampCalculator();
                                }

                                // Heads are built and stamped only for mapped streams; the
                                // calculator receives them in StreamId order, and the stamp
                                // depends on that order.
                                if (currentStreamMapper != null)
                                {
                                    var streamKey = currentStreamMapper.CreateStreamId(streamId);
                                    var streamType = currentStreamMapper.GetStreamTypeByDiscriminatorValue(streamTypeDescriptor);
                                    var streamHead = new StreamHead(streamKey, streamType, streamVersion);
                                    partitionStampCalculator.AppendStreamHead(streamHead);
                                    partitionStreamHeads.Add(streamHead);
                                }
                            }

                            // After the last row, closes the final partition and stream; skipped
                            // when no rows came back or when the last stream has no mapper.
                            if (headPartitions != null && currentStreamMapper != null)
                            {
                                var partitionStamp = partitionStampCalculator.Stamp;
                                headPartitions.Add(new StreamHeadsPartition(currentPartitionDbId, partitionStamp, new ReadOnlyCollection<StreamHead>(partitionStreamHeads)));
                                var streamState = new LocalStreamState(new ReadOnlyCollection<StreamHeadsPartition>(headPartitions));
                                stateDictionary.Add(currentStreamMapper, streamState);
                                existingStreamMappers.Add(currentStreamName);
                            }

                            // Mappers whose streams have no rows get StreamEmptyState, and this
                            // includes streams whose rows were all at version 0 and so were
                            // filtered out by the query. With no rows at all, every mapper gets
                            // it.
                            foreach (var keyValuePair in _mappersByStreamName)
                            {
                                if (existingStreamMappers.Contains(keyValuePair.Key))
                                    continue;

                                stateDictionary.Add(keyValuePair.Value, CommittedEventsStreamHeadsRepository.StreamEmptyState);
                            }

                            return new LocalStreamsState(PartitionSize, stateDictionary);
                        }
                        finally
                        {
                            if (partitionStampCalculator != null)
                                partitionStampCalculator.Dispose();
                        }
                    }
                }
            }

            // Bound as AnsiString, the user id is sent as a non-Unicode string named @userId.
            IDbDataParameter CreateUserIdParameter(IDbCommand userIdCommand, Id<User> id)
            {
                var parameter = userIdCommand.CreateParameter();
                parameter.DbType = DbType.AnsiString;
                parameter.Value = id.Value;
                parameter.ParameterName = "@userId";
                return parameter;
            }
        }

        private IDbConnection CreateDbConnection()
        {
            return _dbConnectionFactory.Create();
        }

        private ICalculateStreamHeadPartitionStamp CreatePartitionStampCalculator()
        {
            return _partitionStampCalculatorFactory.Create();
        }

        protected abstract string EventsTableName { get; }
        /// <summary>
        /// Interpolated straight into the FROM clause, so it must be valid SQL table text.
        /// </summary>
        protected abstract string StreamsTableName { get; }
        /// <summary>
        /// Placed right after the table alias in the FROM clause; empty by default.
        /// </summary>
        protected virtual string OptimizerHint => "";

        private string BuildQueryText()
        {
            // _queryText is volatile; concurrent first calls may each build the text, and the last
            // write stays.
            if (_queryText != null)
                return _queryText;

            // Built once per instance, from its table name and hint. ROW_NUMBER/25+1 numbers
            // partitions per stream, so rows 1-24 are in partition 1 and rows 25-49 in partition
            // 2. Numbering happens before the version filter, so partition ids stay stable when
            // zero-version rows are dropped.
            _queryText = $@"
SELECT [s].[StreamId]
      ,[s].[StreamName]
      ,[s].[TypeDescriptor]
      ,[s].[CommittedVersion]
      ,[s].[PartitionId]
FROM (
SELECT [es].[StreamId]
     , [es].[StreamName]
     , [es].[TypeDescriptor]
     , [es].[CommittedVersion]
     , CAST((ROW_NUMBER() OVER (PARTITION BY [es].[OwnerUserId], [es].[StreamName] ORDER BY [es].[StreamId] ASC) /  {PartitionSize}) + 1 AS INT) AS [PartitionId]
FROM {StreamsTableName} [es] {OptimizerHint}
WHERE [es].[OwnerUserId] = @userId
) s
WHERE s.CommittedVersion > 0
ORDER BY [s].[StreamName], [s].[StreamId]
";
            return _queryText;
        }

        /// <summary>
        /// Column positions are cached in a static field shared by every instance and subclass;
        /// this holds because the SELECT list is the same whatever table names a subclass supplies.
        /// </summary>
        private class Ordinals
        {
            private static Ordinals _ordinals;

            private Ordinals()
            {
            }

            public int StreamName { get; private set; }

            public int StreamId { get; private set; }

            public int TypeDescriptor { get; private set; }

            public int CommittedVersion { get; private set; }

            public int PartitionId { get; private set; }

            public static Ordinals Get(IDataReader reader)
            {
                if (_ordinals != null)
                    return _ordinals;

                _ordinals = new Ordinals()
                {
                    StreamName = reader.GetOrdinal("StreamName"),
                    StreamId = reader.GetOrdinal("StreamId"),
                    TypeDescriptor = reader.GetOrdinal("TypeDescriptor"),
                    CommittedVersion = reader.GetOrdinal("CommittedVersion"),
                    PartitionId = reader.GetOrdinal("PartitionId")
                };

                return _ordinals;
            }
        }
    }
}
