/*
 * Stores balloon notifications in the balloonNotifications_queue table and hands them out one at a
 * time by priority. Enqueue skips an item whose type and data id already have a row; otherwise it
 * inserts the item's JSON and publishes a NewBalloonNotificationEnqueuedMessage. Peek reads the
 * single best row without deleting it: IssueReceived rows younger than 20 seconds are held back,
 * and the rest are ranked by the priority type list, then by age. Rows leave only through the two
 * Remove methods. Each operation opens and disposes its own connection.
 */
using System.Data;
using System.Data.Common;
using System.Text;
using Dapper;
using TaskManager.Application;
using TaskManager.Common.DataAccess;
using TaskManager.Common.Messaging;
using TaskManager.Messaging.Abstractions.Bus;

namespace TaskManager.Infrastructure.PushNotifications.BalloonNotifications.Queue;



public class DatabaseNotificationsQueue : IBalloonNotificationsQueue, IEnqueueBalloonNotifications
{
    /// <summary>
    /// SQL texts built once by the static constructor and shared by every queue instance.
    /// </summary>
    private static class Queries
    {
        internal static readonly string EnqueueQueryText;
        internal static readonly string CheckIfAlreadyExistsQueryText;
        
        internal static readonly string DeleteByNotificationDataIdQueryText;
        internal static readonly string DeleteByNotificationIdQueryText;
        internal static readonly string PeekQuerySelectPartText;

        static Queries()
        {
            EnqueueQueryText                    = BuildEnqueueQueryText();
            CheckIfAlreadyExistsQueryText       = BuildCheckIfAlreadyExistsQueryText();
            
            DeleteByNotificationDataIdQueryText = BuildDeleteByNotificationDataIdQueryText();
            DeleteByNotificationIdQueryText     = BuildDeleteByNotificationIdQueryText();
            PeekQuerySelectPartText             = BuildPeekQuerySelectPartText();
        }


        
        
        
        /// <summary>
        /// Select part only; PrepareOrderedPeekQuery appends the ORDER BY and LIMIT. Types are
        /// compared as text, so the NotificationType column must hold enum names.
        /// </summary>
        private static string BuildPeekQuerySelectPartText()
        {
            return """
                   SELECT Data FROM balloonNotifications_queue WHERE (NotificationType = 'IssueReceived' AND CreatedAt < DATETIME('now', '-20 seconds')) OR NotificationType <> 'IssueReceived'
                   """;
        }

        private static string BuildDeleteByNotificationIdQueryText()
        {
            return """

                   DELETE FROM balloonNotifications_queue
                   WHERE Id = @id
                   """;
        }
        /// <summary>
        /// Removes every row with that type and data id, not just one.
        /// </summary>
        private static string BuildDeleteByNotificationDataIdQueryText()
        {
            return """

                   DELETE FROM balloonNotifications_queue
                   WHERE NotificationType = @notificationType
                         AND NotificationDataId = @notificationDataId
                   """;
        }

        /// <summary>
        /// The CreatedAt column comes from the database clock, not from the item. The item's own
        /// CreatedAt survives only inside the serialized Data.
        /// </summary>
        private static string BuildEnqueueQueryText()
        {
            return """

                   INSERT INTO balloonNotifications_queue (Id, NotificationDataId, NotificationType, Data, CreatedAt)
                   VALUES (@id, @notificationDataId, @notificationType, @data, DATETIME('now'))
                   """;
        }

        private static string BuildCheckIfAlreadyExistsQueryText()
        {
            return """

                   select count(1)
                   from balloonNotifications_queue 
                   WHERE NotificationDataId = @notificationDataId
                     AND NotificationType = @notificationType
                   """;
        }
    }
    
    
    
    
    
    
    private readonly ISerializeBalloonNotifications       _serializer;
    private readonly IDeserializeBalloonNotifications     _deserializer;
    private readonly IPublishMessage                      _messageBus;
    private readonly UserProfile                          _userProfile;
    private readonly IArrangeNotificationsPriority        _notificationsPriority;
    /// <summary>
    /// Captured factory method, so each public operation gets a fresh connection and disposes it
    /// itself.
    /// </summary>
    private readonly Func<IDbConnection>                  _createConnection;
    /// <summary>
    /// The last built peek query and the order stamp it was built for. PrepareOrderedPeekQuery
    /// rebuilds the query only when the stamp changes.
    /// </summary>
    private          string                               _cachedSelectQuery;
    private          string?                              _cachedSelectQueryOrderStamp;



    public DatabaseNotificationsQueue(IDbConnectionFactory           dbConnectionFactory,
                                      IArrangeNotificationsPriority  notificationsPriority,
                                      ISerializeBalloonNotifications serializer, 
                                      IDeserializeBalloonNotifications deserializer, 
                                      IPublishMessage messageBus, 
                                      UserProfile userProfile)
    {
        _serializer    = serializer;
        _deserializer  = deserializer;
        _messageBus    = messageBus;
        _userProfile   = userProfile;
        _notificationsPriority = notificationsPriority;
        _createConnection = dbConnectionFactory.Create;
    }
    
    
    /// <summary>
    /// The duplicate check and the insert run on one connection. A duplicate returns early, so
    /// nothing is published for it.
    /// </summary>
    public void Enqueue(IBalloonNotificationItem notification)
    {
        using (var db = _createConnection())
        {
            var query = Queries.CheckIfAlreadyExistsQueryText;
            var parameters = new 
            {
                notificationDataId = notification.NotificationDataId,
                notificationType   = notification.NotificationType.ToString()
            };
            
            var alreadyExistsCounter = db.QuerySingle<long>(query, parameters);

            if (alreadyExistsCounter > 0)
            {
                return;
            }

            query = Queries.EnqueueQueryText;
            // data holds the full JSON that Peek later deserializes. The other columns exist only
            // for filtering, ordering and deletion.
            var enqueueParameters = new 
                         {
                             id                 = notification.Id,
                             notificationDataId = notification.NotificationDataId,
                             notificationType   = notification.NotificationType.ToString(),
                             data               = _serializer.Serialize(notification)
                         };
            
            db.Execute(query, enqueueParameters);
        }
        
        // Published only after the insert has run and the connection is closed. The message
        // carries the injected profile's user id.
        _messageBus.Publish(new NewBalloonNotificationEnqueuedMessage((string)_userProfile.UserId));
    }

    public void RemoveByDataId(BalloonType type, string notificationDataId)
    {
        using (var db = _createConnection())
        {
            var query = Queries.DeleteByNotificationDataIdQueryText;
            var parameters = new 
                             {
                                 notificationType   = type.ToString(),
                                 notificationDataId = notificationDataId,
                             };
            db.Execute(query, parameters);
        }
    }
    
    public void RemoveByNotificationId(long notificationId)
    {
        using (var db = _createConnection())
        {
            var query = Queries.DeleteByNotificationIdQueryText;
            var parameters = new 
                             {
                                 id = notificationId,
                             };
            db.Execute(query, parameters);
        }
    }

    /// <summary>
    /// Returns the item from the top-ranked row without removing it. It returns null when no row
    /// qualifies, for example when the only rows are IssueReceived items under 20 seconds old.
    /// </summary>
    public IBalloonNotificationItem Peek()
    {
        using (var db = _createConnection())
        {
            // The order is fetched on every call, but the query text is rebuilt only when its
            // Stamp differs from the cached one.
            var order     = _notificationsPriority.GetNotificationsOrder();
            var peekQuery = PrepareOrderedPeekQuery(Queries.PeekQuerySelectPartText, order);
            var reader    = db.ExecuteReader(peekQuery);
            
            using (reader)
            {
                if (reader == null || !reader.Read())
                    return null;

                // Dapper wraps the provider's reader. Unwrapping it to DbDataReader gives access
                // to GetTextReader, which reads column 0, the Data column, as a TextReader for the
                // deserializer.
                var dataReader = (DbDataReader)((IWrappedDataReader)reader).Reader;

                using (var textReader = dataReader.GetTextReader(0))
                {
                    var item = _deserializer.Deserialize(textReader);
                    return item;
                }
            }
        }
    }

    /// <summary>
    /// Builds and caches the full peek query. With TypesOrder [NewMessageIssueProposal,
    /// CloseIssueProposal], the suffix is CASE NotificationType WHEN 'NewMessageIssueProposal' THEN
    /// 0 WHEN 'CloseIssueProposal' THEN 1 ELSE 999 END ASC, CreatedAt ASC LIMIT 1. Listed types
    /// therefore come first in list order, unlisted types such as IssueReminder rank 999, and ties
    /// go to the oldest row.
    /// </summary>
    private string PrepareOrderedPeekQuery(string peekQueryText, NotificationsOrder order)
    {
        bool QueryAlreadyCachedForThisOrder()
        {
            // Uses an ordinal match on the stamp plus a non-blank cached query. The stamp must
            // change whenever TypesOrder changes, or a stale ordering is reused.
            return  string.Equals(_cachedSelectQueryOrderStamp, 
                                  order.Stamp, 
                                  StringComparison.Ordinal) &&
                    !string.IsNullOrWhiteSpace(_cachedSelectQuery);
        }
            
        if (QueryAlreadyCachedForThisOrder()) 
            return _cachedSelectQuery;
        
        
        if (order.TypesOrder.Any() == false)
        {
            _cachedSelectQuery              = $"{peekQueryText}ORDER BY CreatedAt ASC LIMIT 1";
            _cachedSelectQueryOrderStamp    = order.Stamp;
            
            return _cachedSelectQuery;
        }

        var builder = new StringBuilder(peekQueryText);

        builder.AppendLine();
        builder.AppendLine("ORDER BY CASE NotificationType");
        
        for (var i = 0; i < order.TypesOrder.Length; i++)
        {
            var item = order.TypesOrder[i];
            // Type names come from the enum's ToString, the same text the insert stores in the
            // column.
            builder.AppendLine($"WHEN '{item.ToString()}' THEN {i}");
        }

        // 999 keeps unlisted types behind every listed type as long as fewer than 999 types are
        // listed.
        builder.AppendLine("ELSE 999 END ASC, CreatedAt ASC LIMIT 1");
        
        _cachedSelectQuery              = builder.ToString();
        _cachedSelectQueryOrderStamp    = order.Stamp;
        return _cachedSelectQuery;
    }
}
