/*
 * Records that an extra email address was removed from a collaborator and, unlike V1, also names
 * the user id.
 */
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;
using TaskManager.Common;

namespace TaskManager.Domain.Collaborators.Events.CollaboratorAdditionalEmailRemoved
{
    public class CollaboratorAdditionalEmailRemovedV2 : DomainEvent
    {
        protected CollaboratorAdditionalEmailRemovedV2()
        {
        }

        public CollaboratorAdditionalEmailRemovedV2(Id<Collaborator> collaboratorId, Id<User> userId, string email)
        {
            this.Email = email;
            this.CollaboratorId = collaboratorId;
            this.UserId = userId;
        }

        /// <summary>
        /// Calls the three-value constructor first and only then copies the shared DomainEvent
        /// properties from domainEvent; the three-value constructor alone leaves those properties
        /// untouched.
        /// </summary>
        public CollaboratorAdditionalEmailRemovedV2(
            Id<Collaborator> collaboratorId,
            Id<User> userId,
            string email,
            IDomainEvent domainEvent) : this(collaboratorId, userId, email)
        {
            this.CloneCommonProperties(domainEvent);
        }

        public string Email { get; protected set; }
        public Id<Collaborator> CollaboratorId { get; protected set; }
        public Id<User> UserId { get; protected set; }
    }
}
