/*
 * Command data asking to dismiss one notification from a given user's inbox.
 */
using TaskManager.Common;
using TaskManager.Domain.Inbox;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Inbox;

public class DismissNotification : Command
{
    public Id<Notification> NotificationId { get; set; }
    public Id<TaskManager.Domain.Users.User> UserId { get; set; }
}
