/*
 * Builds query specifications over collaborator view items for the domain event observers. The
 * implementing classes are private, so callers can get them only through the factory methods in
 * By. Each specification supplies a predicate over CollaboratorViewItem. The one built from a user
 * id also carries a ViewId derived from that id, so the item can be found by key as well as by
 * predicate.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using TaskManager.Common;
using TaskManager.Common.ReadModel;
using TaskManager.Domain.Collaborators;
using TaskManager.Domain.Users;
using TaskManager.ReadModel.Collaborators.Views;

namespace TaskManager.Infrastructure.DomainEventsObservers.Specifications;

internal class CollaboratorViewItems
{
    public static class By
    {
        /// <summary>
        /// Keys the item by the user id: the ViewId and the predicate are both built from userId,
        /// never from a collaborator id.
        /// </summary>
        public static IViewByIdSpecification<CollaboratorViewItem> ViewId(Id<User> userId)
            => new CollaboratorByViewId(userId);

        public static IViewSpecification<CollaboratorViewItem> CollaboratorId(Id<Collaborator> collaboratorId)
            => new CollaboratorByCollaboratorId(collaboratorId);

        /// <summary>
        /// An item matches if its CollaboratorId is in collaboratorIds or its UserId is in userIds.
        /// For example, collaboratorIds ["c1"] and userIds ["u2"] select both the item of
        /// collaborator c1 and the item of user u2. The arrays are kept by reference.
        /// </summary>
        public static IViewSpecification<CollaboratorViewItem> CollaboratorOrUserIds(string[] collaboratorIds, string[] userIds)
            => new CollaboratorByCollaboratorIdsOrUserIds(collaboratorIds, userIds);
    }

    private class CollaboratorByViewId : IViewByIdSpecification<CollaboratorViewItem>
    {
        private readonly Id<User> _userId;

        public CollaboratorByViewId(Id<User> userId)
        {
            _userId = userId;
            // ViewId comes from the same user id the predicate compares against, so lookup by key
            // and lookup by Expression point at the same item.
            ViewId = ViewId.FromEntityId(userId);
        }

        public Expression<Func<CollaboratorViewItem, bool>> Expression
            => view => view.UserId == _userId.Value;

        public ViewId ViewId { get; }
    }

    private class CollaboratorByCollaboratorId : IViewSpecification<CollaboratorViewItem>
    {
        private readonly Id<Collaborator> _collaboratorId;

        public CollaboratorByCollaboratorId(Id<Collaborator> collaboratorId)
        {
            _collaboratorId = collaboratorId;
        }

        /// <summary>
        /// Expression and Filter state the same condition; change both together so a translated
        /// query and an in-memory check select the same items.
        /// </summary>
        public Expression<Func<CollaboratorViewItem, bool>> Expression
            => view => view.CollaboratorId == _collaboratorId.Value;

        public Func<CollaboratorViewItem, bool> Filter
            => view => view.CollaboratorId == _collaboratorId.Value;
    }

    private class CollaboratorByCollaboratorIdsOrUserIds : IViewSpecification<CollaboratorViewItem>
    {
        private readonly string[] _collaboratorIds;
        private readonly string[] _userIds;

        public CollaboratorByCollaboratorIdsOrUserIds(string[] collaboratorIds, string[] userIds)
        {
            _collaboratorIds = collaboratorIds;
            _userIds = userIds;
        }

        public Expression<Func<CollaboratorViewItem, bool>> Expression
            => view => _collaboratorIds.Contains(view.CollaboratorId) || _userIds.Contains(view.UserId);

        public Func<CollaboratorViewItem, bool> Filter
            => view => _collaboratorIds.Contains(view.CollaboratorId) || _userIds.Contains(view.UserId);
    }
}
