/*
 * Older event recording that an extra email address was removed from a collaborator, holding only
 * the collaborator id and the address, with no user id.
 */
using TaskManager.EventSourcing.Events;
using TaskManager.Common;

namespace TaskManager.Domain.Collaborators.Events.CollaboratorAdditionalEmailRemoved
{
    public class CollaboratorAdditionalEmailRemovedV1 : DomainEvent
    {
        protected CollaboratorAdditionalEmailRemovedV1()
        {
        }

        [System.Obsolete("Use CollaboratorAdditionalEmailRemovedV2 instead")]
        public CollaboratorAdditionalEmailRemovedV1(Id<Collaborator> collaboratorId, string email)
        {
            this.Email = email;
            this.CollaboratorId = collaboratorId;
        }

        public string Email { get; protected set; }
        public Id<Collaborator> CollaboratorId { get; protected set; }
    }
}
