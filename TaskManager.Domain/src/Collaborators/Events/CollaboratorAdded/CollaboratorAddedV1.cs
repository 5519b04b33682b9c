/*
 * Records that a collaborator was added for a user, noting whether that user is virtual and which
 * user did the adding.
 */
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;
using TaskManager.Common;

namespace TaskManager.Domain.Collaborators.Events.CollaboratorAdded
{
    public class CollaboratorAddedV1 : DomainEvent
    {
        protected CollaboratorAddedV1()
        {
        }

        public CollaboratorAddedV1(
            Id<Collaborator> id,
            Id<User> userId,
            bool isVirtualUser,
            Id<User> creatorUserId)
        {
            this.Id = id;
            this.UserId = userId;
            this.IsVirtualUser = isVirtualUser;
            this.CreatorUserId = creatorUserId;
        }

        /// <summary>
        /// Runs the four-value constructor first, then calls CloneCommonProperties with
        /// sourceEvent, so the shared DomainEvent properties are taken from that event after this
        /// event's own values are set.
        /// </summary>
        public CollaboratorAddedV1(
            Id<Collaborator> id,
            Id<User> userId,
            bool isVirtualUser,
            Id<User> creatorUserId,
            IDomainEvent sourceEvent) : this(id, userId, isVirtualUser, creatorUserId)
        {
            this.CloneCommonProperties(sourceEvent);
        }

        public Id<Collaborator> Id { get; protected set; }
        public Id<User> UserId { get; protected set; }
        public bool IsVirtualUser { get; protected set; }
        public Id<User> CreatorUserId { get; protected set; }
    }
}
