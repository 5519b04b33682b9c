/*
 * Registers the state-change services with Autofac and supplies two private implementations for
 * them: one pushes "state changed" signals to a user's SignalR clients, the other keeps the
 * per-user change log in SQL tables through Dapper. A change row is first inserted with AddChange
 * and only becomes visible as the user's current change after MarkChangeFinished stamps
 * FinishedAt. GetChangedViewsSince uses that latest finished change as the upper bound of a diff.
 * Each data-access method opens its own connection from the factory and disposes it before
 * returning, so no connection is shared between calls.
 */
using Autofac;
using Dapper;
using Microsoft.AspNetCore.SignalR;
using TaskManager.Common;
using TaskManager.Common.DataAccess;
using TaskManager.Common.Extensions.Task;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;
using TaskManager.EventSourcing.Store;
using TaskManager.Infrastructure.PushNotifications.StateChangedNotifications;
using TaskManager.Infrastructure.Synchronization.StateChanges;
using TaskManager.Infrastructure.Synchronization.StateChanges.Model;

namespace TaskManager.Local.Api.Infrastructure.DI;

public class StateChangesModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        // No lifetime is given for any of these registrations, so Autofac's default of a new
        // instance per dependency applies.
        builder.RegisterType<SignalrStateChangesNotifications>().As<INotifyStateChanged>();
        builder.RegisterType<SqliteStateSynchronizationDataAccess>().As<IStateChangesDataStore>();
        builder.RegisterType<StateSyncService>().AsSelf();
        builder.RegisterType<StateChangesLog>().AsSelf();
    }


    private class SignalrStateChangesNotifications : INotifyStateChanged
    {
        private readonly IHubContext<StateChangedNotificationsHub, IStateChangedNotifications> _notificationsHub;

        public SignalrStateChangesNotifications(IHubContext<StateChangedNotificationsHub, IStateChangedNotifications>
            notificationsHub
        )
        {
            _notificationsHub = notificationsHub;
        }

        public Task NotifyStateChanged(Id<User> userId)
        {
            // The send to the user's clients is passed to FireAndForget instead of being awaited,
            // so the caller gets a completed task at once and send failures do not reach it.
            _notificationsHub.Clients.User(userId.Value).StateChanged().FireAndForget();
            return Task.CompletedTask;
        }
    }


    private class SqliteStateSynchronizationDataAccess : IStateChangesDataStore
    {
        private readonly IDbConnectionFactory _dbConnectionFactory;

        public SqliteStateSynchronizationDataAccess(IDbConnectionFactory dbConnectionFactory)
        {
            _dbConnectionFactory = dbConnectionFactory;
        }

        public async Task<string> GetCurrentChangeId(string userId)
        {
            using var dbConnection = _dbConnectionFactory.Create();
            // Only finished changes count, and the newest is picked by insertion order (RowId),
            // not by comparing ChangeId values. With no finished change the scalar query yields
            // null.
            var lastChangeId = await dbConnection.ExecuteScalarAsync<string>( /* sql */
                """
                SELECT ChangeId 
                FROM stateChanges_ChangeLog 
                WHERE UserId = @userId AND FinishedAt IS NOT NULL
                ORDER BY RowId DESC 
                LIMIT 1
                """,
                new { userId }
            );
            return lastChangeId;
        }

        public async Task AddChange(IStateChangeCorrelationToken changeId, Id<User> userId,
            string source, DateTime startedAt)
        {
            using var dbConnection = _dbConnectionFactory.Create();
            // FinishedAt is not set here, so GetCurrentChangeId ignores this row until
            // MarkChangeFinished runs for the same user and change.
            await dbConnection.ExecuteAsync( /* sql */
                """
                INSERT INTO stateChanges_ChangeLog (ChangeId, UserId, Source, StartedAt) 
                VALUES (@changeId, @userId, @source, @startedAt)
                """,
                new { changeId = changeId.Value, userId = userId.Value, source, startedAt }
            );
        }

        public async Task MarkChangeFinished(Id<User> userId, IStateChangeCorrelationToken changeId)
        {
            using var dbConnection = _dbConnectionFactory.Create();
            // Matching on both ChangeId and UserId means a change id logged for another user is
            // left untouched.
            await dbConnection.ExecuteAsync( /* sql */
                """
                UPDATE stateChanges_ChangeLog 
                SET FinishedAt = @finishedAt 
                WHERE ChangeId = @changeId
                  AND UserId = @userId
                """,
                new { userId = userId.Value, changeId = changeId.Value, finishedAt = DateTime.UtcNow }
            );
        }

        public async Task<bool> HasChangedViews(IStateChangeCorrelationToken changeId)
        {
            using var dbConnection = _dbConnectionFactory.Create();
            // The COUNT is read as a bool, so a count of 0 becomes false and any larger count
            // true.
            var hasChangeViews = await dbConnection.ExecuteScalarAsync<bool>( /* sql */
                """
                SELECT COUNT(*) 
                FROM stateChanges_ChangedViewLogItem 
                WHERE ChangeId = @changeId
                """,
                new { changeId = changeId.Value }
            );
            return hasChangeViews;
        }


        public async Task<StateDiff> GetChangedViewsSince(Id<User> userId, string? syncToken, string deviceId)
        {
            // The upper bound is fixed before the query runs, and the same value is returned as
            // LastChangeId, so the diff and the token it reports describe the same range of
            // changes.
            var lastChangeId = await GetCurrentChangeId(userId.Value);

            using var db = _dbConnectionFactory.Create();
            // The LEFT JOIN keeps changes that have no view items as a row with null columns. For
            // changes that do have items, only those with HasExternalChange = 1 pass the filter.
            // The range is exclusive of the sync token and inclusive of the current change id.
            using var reader = await db.ExecuteReaderAsync( /* sql */
                """
                SELECT
                        [CVLI].[ViewType]
                      , [CVLI].[ViewId]
                      , [CVLI].[RelatedIssueId]
                      , [CVLI].[RelatedUserId]
                      , [CVLI].[RelatedProjectId]
                      , [CVLI].[RelatedWorkgroupId]
                      , [CVLI].[RelatedListName]
                      , [CVLI].[RelatedInboxItemId]
                      , [CVLI].[ChangeType]
                    FROM [stateChanges_ChangeLog] [CL]
                    LEFT JOIN [stateChanges_ChangedViewLogItem] [CVLI] ON [CL].[ChangeId] = [CVLI].[ChangeId]
                    WHERE [CL].[UserId] = @userId
                      AND [CL].[ChangeId] > @minChangeId
                      AND [CL].[ChangeId] <= @currentChangeId
                      AND ([CVLI].[RowId] IS NULL OR [CVLI].[HasExternalChange] = 1)
                """,
                new { userId = userId.Value, minChangeId = syncToken, currentChangeId = lastChangeId, deviceId }
            );

            // The reader is disposed when the method returns, so the parsed rows are materialised
            // with ToList below before that happens.
            var changedViews = reader.Parse<ChangedView>();

            return new StateDiff
            {
                LastChangeId = lastChangeId,
                ChangedViews = changedViews.ToList()
            };
        }
    }
}
