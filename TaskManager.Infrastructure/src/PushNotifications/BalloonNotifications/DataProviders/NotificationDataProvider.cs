/*
 * Base types for classes that turn a queued balloon notification item into a BalloonNotification.
 * NotificationDataProvider works from the materialized-view context and a database connection,
 * while PublicCatalogNotificationDataProvider's Execute additionally receives a public users
 * catalog and an avatars proxy.
 */
using System.Data;
using TaskManager.ReadModel;
using TaskManager.Common.ReadModel;
using TaskManager.Infrastructure.PushNotifications.BalloonNotifications.Queue;

namespace TaskManager.Infrastructure.PushNotifications.BalloonNotifications.DataProviders
{
    public abstract class NotificationDataProvider<T> : IProvideNotificationItemData<T> where T : IBalloonNotificationItem
    {
        public abstract BalloonNotification Execute(IMaterializedViewsReadContext context, IDbConnection db);
    }
    
    public abstract class PublicCatalogNotificationDataProvider<T> : IProvideNotificationItemData<T> where T : IBalloonNotificationItem
    {
        public abstract BalloonNotification Execute(IMaterializedViewsReadContext context, IDbConnection db, Users.IPublicUsersCatalog publicUsersCatalog, Common.Avatars.IAvatarsProxy avatarsProxy);
    }
}
