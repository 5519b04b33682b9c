/*
 * Supplies query specifications over collaborator-converted notification views, reached only
 * through the nested By factory. ViewId yields a by-id specification that carries a predicate on
 * the view's Id and a precomputed ViewId for direct lookup. CollaboratorId yields a list
 * specification that matches every view for one collaborator. The concrete classes are private, so
 * callers see only the two interfaces.
 */
using System.Linq.Expressions;
using TaskManager.Common;
using TaskManager.Common.ReadModel;
using TaskManager.Domain.Collaborators;
using TaskManager.Domain.Notifications;
using TaskManager.ReadModel.Issues.Views;
using static System.FormattableString;

namespace TaskManager.Infrastructure.DomainEventsObservers.Specifications;

internal static class CollaboratorConvertedNotificationViews
{
    public static class By
    {
        public static IViewByIdSpecification<CollaboratorConvertedNotificationView> ViewId(
            Id<CollaboratorConvertedNotification> notificationId)
        {
            return new CollaboratorConvertedNotificationViewByViewId(notificationId);
        }

        public static IViewSpecification<CollaboratorConvertedNotificationView> CollaboratorId(Id<Collaborator> collaboratorId)
        {
            return new CollaboratorConvertedNotificationViewByCollaboratorId(collaboratorId);
        }
    }

    private class CollaboratorConvertedNotificationViewByViewId(Id<CollaboratorConvertedNotification> notificationId) : IViewByIdSpecification<CollaboratorConvertedNotificationView>
    {
        public Expression<Func<CollaboratorConvertedNotificationView, bool>> Expression => view =>
            view.Id == _notificationId.Value;

        /// <summary>
        /// Computed once from the constructor argument and exposed beside Expression, so a store
        /// can fetch by key instead of evaluating the predicate; both come from the same
        /// notification id.
        /// </summary>
        public ViewId ViewId { get; } = ViewId.FromEntityId(notificationId);

        private readonly Id<CollaboratorConvertedNotification> _notificationId = notificationId;
    }

    private class CollaboratorConvertedNotificationViewByCollaboratorId(Id<Collaborator> collaboratorId) : IViewSpecification<CollaboratorConvertedNotificationView>
    {
        public Expression<Func<CollaboratorConvertedNotificationView, bool>> Expression => view =>
            view.CollaboratorId == _collaboratorId.Value;

        /// <summary>
        /// Same predicate as Expression, but as a plain delegate for filtering views already in
        /// memory; a change to one must be mirrored in the other, or the two evaluation paths will
        /// disagree.
        /// </summary>
        public Func<CollaboratorConvertedNotificationView, bool> Filter => view =>
            view.CollaboratorId == _collaboratorId.Value;

        private readonly Id<Collaborator> _collaboratorId = collaboratorId;
    }
}
