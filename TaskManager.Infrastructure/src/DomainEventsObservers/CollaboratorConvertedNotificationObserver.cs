/*
 * Projects collaborator-conversion notification events into a materialized
 * CollaboratorConvertedNotificationView, one view per notification id, written through the
 * injected projection writer. Creation builds the view and copies the collaborator's current
 * display name from the collaborator read model when a matching item exists. Later display-name
 * events rewrite the name on views matched by collaborator id, so the view keeps following the
 * collaborator. Dismissal stamps a time, removal and restoration toggle a removed flag, and
 * reverting the creation event deletes the view.
 */
using TaskManager.Application;
using TaskManager.Common;
using TaskManager.Common.ReadModel;
using TaskManager.Common.Text;
using TaskManager.Domain.Collaborators.Events.CollaboratorConvertedToReal;
using TaskManager.Domain.Collaborators.Events.CollaboratorDisplayNameChanged;
using TaskManager.Domain.Collaborators.Events.CollaboratorRemoved;
using TaskManager.Domain.Notifications.Events;
using TaskManager.Infrastructure.Views;
using TaskManager.ReadModel.Collaborators.Views;
using TaskManager.ReadModel.Issues.Views;
using TaskManager.Domain.Collaborators.Events;
using TaskManager.Domain.Collaborators.Events.CollaboratorRecovered;
using TaskManager.Infrastructure.DomainEventsObservers;
using TaskManager.Infrastructure.DomainEventsObservers.Specifications;

namespace TaskManager.Infrastructure.DomainEventsObservers
{
    public class CollaboratorConvertedNotificationObserver :
        UserDomainEventsObserver<CollaboratorConvertedNotificationObserver>
    {
        /// <summary>
        /// All reads and writes of the notification views go through this writer; the handlers only
        /// pick the view and describe the change.
        /// </summary>
        private readonly MaterializedViewProjectionWriter<CollaboratorConvertedNotificationView> _writer;
        /// <summary>
        /// Read only at notification creation, to seed the display name.
        /// </summary>
        private readonly IViewRepository<CollaboratorViewItem> _collaborators;
        /// <summary>
        /// Used only by the removal handler, which records its change with an external change
        /// source instead of the event.
        /// </summary>
        private readonly ICreateMaterializedViewChangeSource _changeSourceFactory;

        public CollaboratorConvertedNotificationObserver(
            MaterializedViewProjectionWriter<CollaboratorConvertedNotificationView> writer,
            IViewRepository<CollaboratorViewItem> collaborators,
            UserProfile userProfile,
            ICreateMaterializedViewChangeSource changeSourceFactory) : base(userProfile)
        {
            _writer = writer;
            _collaborators = collaborators;
            _changeSourceFactory = changeSourceFactory;
        }

        public void When(CollaboratorConvertedNotificationCreatedV2 notificationCreated)
        {
            // Looked up before Initialize so the lambda can capture it. It is null when no
            // collaborator view matches, and then the display name stays unset until a
            // display-name event arrives.
            var collaborator = _collaborators.GetSingleOrDefault(
                CollaboratorViewItems.By.CollaboratorId(notificationCreated.CollaboratorId));

            _writer.Initialize(
                CollaboratorConvertedNotificationViews.By.ViewId(notificationCreated.Id),
                (view, e) =>
                {
                    // `??=` keeps an Id the view already has and assigns the event's Id only when
                    // it is null.
                    view.Id ??= e.Id;
                    view.OwnerUserId = e.OwnerUserId.Value;
                    view.CollaboratorId = e.CollaboratorId.Value;

                    if (collaborator is not null)
                    {
                        view.CollaboratorDisplayName = collaborator.DisplayName;
                    }
                },
                notificationCreated);
        }

        public void Revert(CollaboratorConvertedNotificationCreatedV2 notificationCreated)
        {
            // Undoes the creation by deleting the view with the same notification id.
            _writer.Remove(CollaboratorConvertedNotificationViews.By.ViewId(notificationCreated.Id), notificationCreated);
        }

        public void When(CollaboratorDisplayNameAttachedV2 displayNameAttached)
        {
            // Matched by collaborator id rather than view id, because the event names only the
            // collaborator.
            _writer.Update(
                CollaboratorConvertedNotificationViews.By.CollaboratorId(displayNameAttached.CollaboratorId),
                (v, e) =>
                {
                    // The attached event carries a display-name object, so the text is read from
                    // its DisplayName member.
                    v.CollaboratorDisplayName = e.DisplayName.DisplayName;
                },
                displayNameAttached);
        }

        public void When(CollaboratorDisplayNameChangedV3 collaboratorDisplayNameChanged)
        {
            _writer.Update(
                CollaboratorConvertedNotificationViews.By.CollaboratorId(collaboratorDisplayNameChanged.CollaboratorId),
                (v, e) =>
                {
                    v.CollaboratorDisplayName = e.DisplayName;
                },
                collaboratorDisplayNameChanged);
        }

        public void When(CollaboratorConvertedNotificationDismissedV2 notificationDismissed)
        {
            _writer.Update(
                CollaboratorConvertedNotificationViews.By.ViewId(notificationDismissed.Id),
                (view, e) =>
                {
                    view.DismissedAt = e.DismissedAt;
                },
                notificationDismissed);
        }

        public void When(CollaboratorRemovedV1 collaboratorRemoved)
        {
            // Matched by the event's Id. Unlike the other handlers, it takes a one-argument lambda
            // and an external change source instead of passing the event.
            _writer.Update(
                CollaboratorConvertedNotificationViews.By.CollaboratorId(collaboratorRemoved.Id),
                collaborator => { collaborator.CollaboratorIsRemoved = true; },
                _changeSourceFactory.CreateExternalChangeSource());
        }

        public void When(CollaboratorRestoredV1 collaboratorRestored)
        {
            // Clears the flag set by the removal handler, and passes the event itself as the
            // change source.
            _writer.Update(
                CollaboratorConvertedNotificationViews.By.CollaboratorId(collaboratorRestored.Id),
                (collaborator, e) =>
                {
                    collaborator.CollaboratorIsRemoved = false;
                },
                collaboratorRestored);
        }
    }
}
