/*
 * Dismisses the collaborator-converted notification that belongs to a collaborator. The handler
 * derives the notification id from the collaborator id with the same generator call the create
 * handler uses, so both handlers address the same notification.
 */
using TaskManager.Common;
using TaskManager.Domain.Collaborators;
using TaskManager.Domain.Notifications;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.UserNotifications.CollaboratorConverted
{
    public class DismissCollaboratorConvertedNotification : Command
    {
        public Id<User> OwnerUserId { get; set; }
        public Id<Collaborator> CollaboratorId { get; set; }
    }

    public class DismissCollaboratorConvertedNotificationHandler : IHandleCommand<DismissCollaboratorConvertedNotification>
    {
        private readonly ICollaboratorConvertedNotificationsRepository _collaboratorConvertedNotifications;
        private readonly IGenerateCollaboratorConvertedNotification _collaboratorConvertedNotificationIds;

        public DismissCollaboratorConvertedNotificationHandler(ICollaboratorConvertedNotificationsRepository collaboratorConvertedNotifications, IGenerateCollaboratorConvertedNotification collaboratorConvertedNotificationIds)
        {
            _collaboratorConvertedNotifications = collaboratorConvertedNotifications;
            _collaboratorConvertedNotificationIds = collaboratorConvertedNotificationIds;
        }

        public void Handle(DismissCollaboratorConvertedNotification command)
        {
            var notificationId = _collaboratorConvertedNotificationIds.GenerateForCollaborator(command.CollaboratorId);
            var notification = _collaboratorConvertedNotifications.GetById(notificationId);
            // For a missing notification the null-conditional yields null, which is not true, so
            // nothing is saved. Otherwise Dismiss reports whether it changed anything, and only a
            // true result leads to a save.
            if (notification?.Dismiss() == true)
                _collaboratorConvertedNotifications.Save(notification, command);
        }
    }
}
