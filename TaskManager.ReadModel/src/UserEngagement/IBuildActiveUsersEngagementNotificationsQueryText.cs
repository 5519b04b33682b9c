/*
 * Supplies query text, as a string, for active users' engagement notifications.
 */
namespace TaskManager.ReadModel.UserEngagement;

public interface IBuildActiveUsersEngagementNotificationsQueryText
{
    string GetQueryText();
}
