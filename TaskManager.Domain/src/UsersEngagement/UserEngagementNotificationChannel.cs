/*
 * Lists the channels engagement notifications can target: desktop and mobile.
 */
namespace TaskManager.Domain.UsersEngagement {
    public enum UserEngagementNotificationChannel {
        Desktop,
        Mobile
    }
}
