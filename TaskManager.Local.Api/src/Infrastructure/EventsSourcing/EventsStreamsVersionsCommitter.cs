/*
 * Writes the committed version of each given event stream to the events_streams table, limited to
 * rows of the owner user this instance was built with. All updates share one transaction and one
 * reused command. The owner parameter is bound once, and only the stream id and version are
 * rebound for each item, so either every update is committed or none is. The work runs
 * synchronously, and the returned task is already complete.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using TaskManager.Application;
using TaskManager.Common.DataAccess;
using TaskManager.EventSourcing;

namespace TaskManager.Local.Api.Infrastructure.EventsSourcing
{
    public class EventsStreamsVersionsCommitter : ICommitEventsStreamsVersion
    {
        private readonly UserProfile _ownerUser;
        private readonly IDbConnectionFactory _dbConnectionFactory;

        public EventsStreamsVersionsCommitter(UserProfile ownerUser, IDbConnectionFactory dbConnectionFactory)
        {
            _ownerUser = ownerUser;
            _dbConnectionFactory = dbConnectionFactory;
        }
        
        public Task MarkStreamsAsCommitted(IReadOnlyCollection<StreamCommittedVersion> streamsCommittedVersions)
        {
            using (var db = _dbConnectionFactory.Create())
            {
                // The factory may return a connection that is already open, so Open is called only
                // when needed; BeginTransaction requires an open connection.
                if (db.State != ConnectionState.Open)
                {
                    db.Open();
                }

                using (var transaction = db.BeginTransaction())
                {
                    using (var command = db.CreateCommand())
                    {
                        command.CommandText = @"
UPDATE events_streams
SET CommittedVersion = @committedVersion
WHERE StreamId = @streamId
  AND OwnerUserId = @ownerUserId
";

                        // Parameters are created once and reused for every stream; only their
                        // values change inside the loop.
                        var streamIdParameter = command.CreateParameter();
                        streamIdParameter.ParameterName = "@streamId";
                        streamIdParameter.DbType = DbType.AnsiString;

                        var committedVersionParameter = command.CreateParameter();
                        committedVersionParameter.ParameterName = "@committedVersion";
                        committedVersionParameter.DbType = DbType.Int32;

                        var ownerUserParameter = command.CreateParameter();
                        ownerUserParameter.ParameterName = "@ownerUserId";
                        ownerUserParameter.DbType = DbType.AnsiString;
                        ownerUserParameter.Value = _ownerUser.UserId.Value;

                        command.Parameters.Add(streamIdParameter);
                        command.Parameters.Add(committedVersionParameter);
                        command.Parameters.Add(ownerUserParameter);

                        // An empty collection runs no updates and commits an empty transaction. A
                        // stream id with no row for this owner updates zero rows and raises no
                        // error.
                        foreach (var committedVersion in streamsCommittedVersions)
                        {
                            streamIdParameter.Value = committedVersion.StreamId.Value;
                            committedVersionParameter.Value = committedVersion.CommittedVersion;

                            command.ExecuteNonQuery();
                        }

                        // Reached only if every update succeeded; an exception before this leaves
                        // the transaction uncommitted, and disposing it rolls the updates back.
                        transaction.Commit();
                    }
                }

            }
            return Task.CompletedTask;
        }
    }
}
