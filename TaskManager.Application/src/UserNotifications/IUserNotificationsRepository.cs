/*
 * Repository of UserNotification entities; it adds nothing to the generic event-sourced repository
 * contract.
 */
using TaskManager.Domain.Notifications;
namespace TaskManager.Application.UserNotifications;
public interface IUserNotificationsRepository
  : IEventSourcedEntityRepository<UserNotification>
{
}
