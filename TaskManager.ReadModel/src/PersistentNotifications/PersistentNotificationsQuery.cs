/*
 * Loads persistent notifications from their materialized view and maps each row to an id and type
 * pair. The query can optionally be narrowed to given ids. Filtering is part of the database
 * query, while the mapping runs in memory after ToListAsync.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using TaskManager.Common.ReadModel;
using TaskManager.ReadModel.PersistentNotifications.Views;

namespace TaskManager.ReadModel.PersistentNotifications
{
    public class PersistentNotificationsQuery : IAsyncQuery<IEnumerable<PersistentNotification>>
    {
        /// <summary>
        /// Null means no id filter. An empty array matches no notification.
        /// </summary>
        private readonly string[]? _notificationsIds;

        /// <summary>
        /// Initializes a new instance of the <see cref="PersistentNotificationsQuery"/> class, that queries for persistent notifications
        /// </summary>
        public PersistentNotificationsQuery(string[]? notificationsIds = null)
        {
            _notificationsIds = notificationsIds;
        }

        public async Task<IEnumerable<PersistentNotification>> ExecuteAsync(IMaterializedViewsReadContext context)
        {
            // The Select after ToListAsync is deferred LINQ-to-objects. Mapping therefore runs
            // each time the caller enumerates the result, but against rows already loaded.
            var unreadNotifications = (await context.View<PersistentNotificationsView>()
                .Where(x => _notificationsIds == null || _notificationsIds.Contains(x.NotificationId))
                .ToListAsync()).Select(x => new PersistentNotification
                {
                    NotificationId = x.NotificationId,
                    NotificationType = x.NotificationType
                });

            return unreadNotifications;
        }
    }
}
