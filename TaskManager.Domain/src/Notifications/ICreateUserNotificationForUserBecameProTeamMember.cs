/*
 * Builds a user notification telling a user they became a pro team member.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.Notifications;

public interface ICreateUserNotificationForUserBecameProTeamMember
{
    public UserNotification CreateForUserBecameProTeamMember(Id<User> userId);
}
