/*
 * Older event recording an extra email address added to a collaborator; it carries only the
 * collaborator and the address, with no user id.
 */
using TaskManager.EventSourcing.Events;
using TaskManager.Common;

namespace TaskManager.Domain.Collaborators.Events.CollaboratorAdditionalEmailAdded
{
    public class CollaboratorAdditionalEmailAddedV1 : DomainEvent
    {
        /// <summary>
        /// Stays callable by derived types and by reflection even though the public constructor is
        /// marked obsolete.
        /// </summary>
        protected CollaboratorAdditionalEmailAddedV1()
        {
        }

        [System.Obsolete("Use CollaboratorAdditionalEmailAddedV2 instead")]
        public CollaboratorAdditionalEmailAddedV1(Id<Collaborator> collaboratorId, string email)
        {
            this.Email = email;
            this.CollaboratorId = collaboratorId;
        }

        public string Email { get; protected set; }
        public Id<Collaborator> CollaboratorId { get; protected set; }
    }
}
