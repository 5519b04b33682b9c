/*
 * Publishes one CollaboratorConvertedNotificationsChangedMessage for the current user when any
 * changed CollaboratorConvertedNotificationView in the batch has a non-empty
 * CollaboratorDisplayName.
 */
using System.Linq;
using TaskManager.Application;
using TaskManager.Common.Messaging;
using TaskManager.Infrastructure.Views;
using TaskManager.Messaging.Abstractions.Bus;
using TaskManager.ReadModel.Issues.Views;

namespace TaskManager.Infrastructure.Synchronization.Effects.MaterializedViews.Observers
{
    public class CollaboratorConvertedNotificationObserver: MaterializedViewChangesObserver<CollaboratorConvertedNotificationView>
    {
        private readonly UserProfile _userProfile;
        private readonly IPublishMessage _messages;

        public CollaboratorConvertedNotificationObserver(
            UserProfile userProfile,
            IPublishMessage messages)
        {
            _userProfile = userProfile;
            _messages = messages;
        }

        protected override void Apply(ViewsChanges<CollaboratorConvertedNotificationView> viewsChanges)
        {
            // Any stops at the first match, so a batch with ten such views still sends one
            // message; deleted views and changes with a null or empty name never trigger it.
            if (viewsChanges.Changed.Any(x => !string.IsNullOrEmpty(x.CollaboratorDisplayName)))
            {
                _messages.Publish(new CollaboratorConvertedNotificationsChangedMessage(_userProfile.UserId));
            }
        }
    }
}
