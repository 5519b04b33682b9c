/*
 * User-scoped message with no payload beyond the owner user id passed to the base.
 */
namespace TaskManager.Common.Messaging
{
    public class CollaboratorConvertedNotificationsChangedMessage : UserScopedMessage
    {
        public CollaboratorConvertedNotificationsChangedMessage(string messageOwnerUserId) : base(messageOwnerUserId)
        {
        }
    }
}
