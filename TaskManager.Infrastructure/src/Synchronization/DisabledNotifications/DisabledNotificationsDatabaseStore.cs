/*
 * Keeps disabled-synchronization incidents in a database as a queue of rows. Notify inserts one
 * row per failed command id, all tagged with one new incident id. Peek reads the rows the peek
 * query returns and folds them into one notification with a CSV body, and Dequeue deletes rows by
 * user and incident id. The SQL text comes from the three injected builders, so the column
 * positions Peek reads depend on the peek query. Each call opens and disposes its own connection.
 */
using System;
using System.Data;
using System.Text;
using System.Threading.Tasks;
using Dapper;
using TaskManager.Common.DataAccess;
using TaskManager.Domain.Users;
using TaskManager.Infrastructure.Synchronization.ConflictsResolution;
using TaskManager.Infrastructure.Synchronization.Phases;
using TaskManager.Infrastructure.Synchronization.Phases.PushChanges;
using Id = TaskManager.Common.Id<TaskManager.Domain.Users.User>;

namespace TaskManager.Infrastructure.Synchronization.DisabledNotifications
{
    public class
        DisabledNotificationsDatabaseStore : IDisabledSynchronizationNotificationsQueue,
            IDequeueDisabledSynchronizationNotification, IPeekDisabledSynchronizationNotification,
            INotifyAboutDisabledSynchronization
    {
        private readonly IDbConnectionFactory _dbConnectionFactory;
        private readonly IBuildInsertQuery _insertQuery;
        private readonly IBuildPeekQuery _peekQuery;
        private readonly IBuildDequeueQuery _dequeueQuery;

        public DisabledNotificationsDatabaseStore(
            IDbConnectionFactory dbConnectionFactory,
            IBuildInsertQuery insertQuery,
            IBuildPeekQuery peekQuery,
            IBuildDequeueQuery dequeueQuery)
        {
            _dbConnectionFactory = dbConnectionFactory;
            _insertQuery = insertQuery;
            _peekQuery = peekQuery;
            _dequeueQuery = dequeueQuery;
        }

        public async Task Notify(Id userId, PhaseResult<IPushChangesData> data)
        {
            // Any null link in this chain ends the call with nothing stored; an empty id list
            // passes the guard, but the loop then inserts no rows.
            if (data?.Data?.FailedCommand?.CommandsIds == null)
            {
                return;
            }

            // One id per call groups every command of this failure; the N format gives 32 hex
            // digits without hyphens.
            string incidentId = Guid.NewGuid().ToString("N");

            var query = _insertQuery.Build();

            using (var db = _dbConnectionFactory.Create())
            {
                // Each id is inserted by its own statement on the same connection; no transaction
                // wraps these inserts.
                foreach (var commandId in data.Data.FailedCommand.CommandsIds)
                {
                    await db.ExecuteAsync(query, new
                    {
                        userId = userId.Value,
                        incidentId = incidentId,
                        commandId = commandId
                    });
                }
            }
        }

        public async Task<DisabledSynchronizationNotification> Peek()
        {
            bool hasData = false;
            string userId = null;
            string incidentId = null;
            DateTime createdAt = DateTime.MinValue;

            using (var db = _dbConnectionFactory.Create())
            using (var reader = await db.ExecuteReaderAsync(_peekQuery.Build()))
            {
                var dataBuilder = new StringBuilder();
                dataBuilder.AppendLine(
                    "CommandId,CommandCreatedAt,CommandType,StreamId,StreamName,StreamType,EventName,StreamMutatedVersion,StreamUnmutatedVersion");

                while (reader.Read())
                {
                    // The user, incident and creation time come from the first row only.
                    if (!hasData)
                    {
                        userId = reader.GetString(0);
                        incidentId = reader.GetString(1);
                        createdAt = reader.GetDateTime(2);
                        hasData = true;
                    }

                    // Rows with a null StreamId column are left out of the CSV but still count as
                    // data, so a notification may carry only the header line.
                    if (!reader.IsDBNull(6))
                    {
                        // The s specifier writes the command time in sortable ISO-style form
                        // without an offset; text fields are wrapped in quotes and the two
                        // versions are written bare.
                        dataBuilder.AppendFormat("{0},\"{1:s}\",\"{2}\",\"{3}\",\"{4}\",\"{5}\",\"{6}\",{7},{8}{9}",
                            reader.GetInt64(3),
                            reader.GetDateTime(4),
                            reader.GetString(5),
                            reader.GetString(6),
                            reader.GetString(7),
                            reader.GetString(8),
                            reader.GetString(9),
                            reader.GetInt32(10).ToString(),
                            reader.GetInt32(11).ToString(),
                            Environment.NewLine);
                    }
                }

                // Null means the peek query returned no rows.
                return hasData
                    ? new DisabledSynchronizationNotification(userId, incidentId, createdAt, dataBuilder.ToString())
                    : null;
            }
        }

        public async Task Dequeue(string userId, string incidentId)
        {
            var query = _dequeueQuery.Build();

            using (var db = _dbConnectionFactory.Create())
            {
                await db.ExecuteAsync(query, new
                {
                    userId = userId,
                    incidentId = incidentId,
                });
            }
        }

        /// <summary>
        /// Each builder returns SQL that is run as is; the insert query must take userId,
        /// incidentId and commandId parameters, and the dequeue query userId and incidentId.
        /// </summary>
        public interface IBuildInsertQuery
        {
            string Build();
        }

        public interface IBuildPeekQuery
        {
            string Build();
        }

        public interface IBuildDequeueQuery
        {
            string Build();
        }
    }
}
