/*
 * Materialized view row for a persistent notification, scoped to an owning user through
 * IUserScopedView. The row carries the notification's id and type, plus Related properties that
 * are get-only and have no value assigned anywhere in this class.
 */
using TaskManager.Common.ReadModel;

namespace TaskManager.ReadModel.PersistentNotifications.Views
{
    /// <summary>
    /// Persistent actionable notifications
    /// </summary>
    public class PersistentNotificationsView : IUserScopedView
    {
        /// <summary>
        /// The notification id doubles as the row's view identity, so it must be unique within the
        /// view.
        /// </summary>
        public string ViewId => NotificationId;
        public long Version { get; set; }
        public string OwnerUserId { get; set; }
        public string NotificationId { get; set; }
        public string NotificationType { get; set; }
        public string RelatedIssueId { get; }
        public string RelatedUserId { get; }
        public string RelatedProjectId { get; }
        public string RelatedWorkgroupId { get; }
        public string RelatedListName { get; }
        public string RelatedInboxItemId { get; }
    }
}
