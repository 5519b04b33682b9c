/*
 * Creates the collaborator-converted notification for a collaborator if it does not exist yet. The
 * id generator derives the notification id from the collaborator id, and that id is looked up
 * first, so repeating the command for the same collaborator changes nothing.
 */
using TaskManager.Common;
using TaskManager.Domain.Collaborators;
using TaskManager.Domain.Notifications;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.UserNotifications.CollaboratorConverted
{
    public class CreateCollaboratorConvertedNotification : Command
    {
        public Id<User> OwnerUserId { get; set; }
        public Id<Collaborator> CollaboratorId { get; set; }
        public bool IsDismissed { get; set; }
    }

    public class CreateCollaboratorConvertedNotificationHandler : IHandleCommand<CreateCollaboratorConvertedNotification>
    {
        private readonly ICollaboratorConvertedNotificationsRepository _collaboratorConvertedNotifications;
        private readonly IGenerateCollaboratorConvertedNotification _collaboratorConvertedNotificationIds;

        public CreateCollaboratorConvertedNotificationHandler(ICollaboratorConvertedNotificationsRepository collaboratorConvertedNotifications, IGenerateCollaboratorConvertedNotification collaboratorConvertedNotificationIds)
        {
            _collaboratorConvertedNotifications = collaboratorConvertedNotifications;
            _collaboratorConvertedNotificationIds = collaboratorConvertedNotificationIds;
        }

        public void Handle(CreateCollaboratorConvertedNotification command)
        {
            var notificationId = _collaboratorConvertedNotificationIds.GenerateForCollaborator(command.CollaboratorId);
            var notification = _collaboratorConvertedNotifications.GetById(notificationId);
            // An existing notification is left untouched, including its dismissed state, even when
            // IsDismissed differs from it.
            if (notification is null)
            {
                notification = new Domain.Notifications.CollaboratorConvertedNotification(
                    notificationId,
                    command.OwnerUserId,
                    command.CollaboratorId);

                // Dismissing before the single Save means the notification is stored already
                // dismissed, with no second save needed.
                if (command.IsDismissed)
                    notification.Dismiss();

                _collaboratorConvertedNotifications.Save(notification, command);
            }
        }
    }
}
