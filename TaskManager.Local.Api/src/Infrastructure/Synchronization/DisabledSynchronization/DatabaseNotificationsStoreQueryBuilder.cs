/*
 * Supplies the SQL statements for the disabled-synchronization notification store: insert a
 * notification, read the oldest unprocessed incident with its command and events, and mark an
 * incident processed. Each text is built once and kept in a static field shared by all instances.
 */
using TaskManager.Infrastructure.Synchronization.DisabledNotifications;

namespace TaskManager.Local.Api.Infrastructure.Synchronization.DisabledSynchronization;

public class DatabaseNotificationsStoreQueryBuilder :
    DisabledNotificationsDatabaseStore.IBuildInsertQuery,
    DisabledNotificationsDatabaseStore.IBuildPeekQuery,
    DisabledNotificationsDatabaseStore.IBuildDequeueQuery
{
    private static string _insertQuery;
    private static string _peekQuery;
    private static string _dequeueQuery;

    string DisabledNotificationsDatabaseStore.IBuildInsertQuery.Build()
    {
        return _insertQuery ??= """

        INSERT INTO disabled_synchronization_notifications (UserId, IncidentId, CommandId, CreatedAt)
        VALUES (@userId, @incidentId, @commandId, DATETIME('now'))
        """;
    }

    string DisabledNotificationsDatabaseStore.IBuildPeekQuery.Build()
    {
        // The subquery picks the IncidentId of the earliest-created unprocessed row, and the outer
        // query returns every row of that incident. Left joins keep a notification with no command
        // or events as one row with null columns, while a command that wrote three events yields
        // three rows.
        return _peekQuery ??= """

        SELECT
             dsn.UserId
        	,dsn.IncidentId
        	,dsn.CreatedAt
        	,cq.Id as CommandId
        	,cq.CreatedAt as CommandCreatedAt
        	,json_extract(cq.Data, '$.$type') as CommandType
            ,eq.StreamId
            ,es.StreamName
            ,es.TypeDescriptor as StreamType
            ,eq.EventName
            ,eq.StreamMutatedVersion
            ,eq.StreamUnmutatedVersion
        FROM
            disabled_synchronization_notifications dsn
            LEFT JOIN commands_queue cq ON dsn.CommandId = cq.Id
            LEFT JOIN events eq on cq.Id = eq.CommandId
            LEFT JOIN events_streams es on es.StreamId = eq.StreamId
        WHERE
            dsn.IncidentId = (SELECT IncidentId FROM disabled_synchronization_notifications
                              WHERE ProcessedAt IS NULL ORDER BY CreatedAt ASC LIMIT 1)

        """;
    }

    string DisabledNotificationsDatabaseStore.IBuildDequeueQuery.Build()
    {
        // Marks all rows of the user's incident processed, so the next peek moves on to the next
        // oldest incident.
        return _dequeueQuery ??= """

        UPDATE disabled_synchronization_notifications SET ProcessedAt = DATETIME('now')
        WHERE UserId = @userId AND IncidentId = @incidentId
        """;
    }
}
