/*
 * Records an extra email address added to a collaborator, and adds the user id that the V1 form
 * lacks.
 */
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;
using TaskManager.Common;

namespace TaskManager.Domain.Collaborators.Events.CollaboratorAdditionalEmailAdded
{
    public class CollaboratorAdditionalEmailAddedV2 : DomainEvent
    {
        protected CollaboratorAdditionalEmailAddedV2()
        {
        }

        /// <summary>
        /// Values are stored as given; the email is not checked or normalised here.
        /// </summary>
        public CollaboratorAdditionalEmailAddedV2(Id<Collaborator> collaboratorId, Id<User> userId, string email)
        {
            this.UserId = userId;
            this.Email = email;
            this.CollaboratorId = collaboratorId;
        }

        /// <summary>
        /// Sets the three values through the short constructor, then copies the shared DomainEvent
        /// properties from domainEvent.
        /// </summary>
        public CollaboratorAdditionalEmailAddedV2(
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
