/*
 * Keeps archived-event removal requests as rows in events_archived_events_removal_queue and works
 * on them with Dapper. Enqueue inserts a row, and Peek reads the row with the lowest RowId without
 * deleting it. Dequeue deletes that row after the work is done, so a request survives a failure
 * between Peek and Dequeue. Each method opens and disposes its own connection from the factory.
 */
using TaskManager.Application.DomainArchiving;
using TaskManager.Common;
using TaskManager.Common.DataAccess;
using TaskManager.Domain.Users;
using Dapper;

namespace TaskManager.Local.Api.DomainArchiving;

public class ArchivedEventsRemovalQueue: IEnqueueArchivedEventsRemoval, IArchivedEventsRemovalQueue
{
    private readonly IDbConnectionFactory _dbConnectionFactory;

    #region SQL

    

    /// <summary>
    /// Ordering by RowId ascending with LIMIT 1 returns only the head of the queue, in insertion
    /// order. An empty table returns no row at all.
    /// </summary>
    private const string PeekQueryText = """

                                         SELECT OwnerUserId, StreamId, ArchivedVersion, ArchivingEventId
                                         FROM events_archived_events_removal_queue
                                         ORDER BY RowId ASC
                                         LIMIT 1
                                         """;

    private const string EnqueueQueryText = """

                                            INSERT INTO events_archived_events_removal_queue (OwnerUserId, StreamId, ArchivedVersion, ArchivingEventId)
                                            VALUES (@ownerUserId, @streamId, @archivedVersion, @archivingEventId)
                                            """;

    /// <summary>
    /// The delete matches owner, stream and archived version but not ArchivingEventId. Any rows
    /// sharing those three values are therefore removed together.
    /// </summary>
    private const string DequeueQueryText = """

                                            DELETE
                                            FROM events_archived_events_removal_queue
                                            WHERE OwnerUserId = @ownerUserId AND StreamId = @streamId AND ArchivedVersion = @archivedVersion
                                            """;

    #endregion
    
    public ArchivedEventsRemovalQueue(IDbConnectionFactory dbFactory)
    {
        _dbConnectionFactory = dbFactory;
    }

    public IArchivedEventsRemovalQueue.Item? Peek()
    {
        using var connection = _dbConnectionFactory.Create();
        // Columns map to Item properties by name. When the table is empty the result is null,
        // which ends the hosted job's loop.
        return connection.QueryFirstOrDefault<IArchivedEventsRemovalQueue.Item>(PeekQueryText);
    }

    public void Dequeue(IArchivedEventsRemovalQueue.Item item)
    {
        using var connection = _dbConnectionFactory.Create();
        connection.Execute(DequeueQueryText, 
            new
            {
                ownerUserId = item.OwnerUserId,
                streamId = item.StreamId,
                archivedVersion = item.ArchivedVersion,
                archivingEventId = item.ArchivingEventId
            });
    }

    /// <summary>
    /// Duplicates are not checked here, so enqueueing the same four values twice inserts two rows.
    /// </summary>
    public void Enqueue(Id<User> ownerUserId, string streamId, int archivedVersion, long archivingEventId)
    {
        using var connection = _dbConnectionFactory.Create();
        connection.Execute(EnqueueQueryText, new 
        {
            ownerUserId = ownerUserId,
            streamId = streamId,
            archivedVersion = archivedVersion,
            archivingEventId = archivingEventId
        });
    }
}
