/*
 * Records the deletion of a collaborator, holding the collaborator id and the user id given to the
 * public constructor, which stores both as given.
 */
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;
using TaskManager.Common;

namespace TaskManager.Domain.Collaborators.Events.CollaboratorDeleted
{
    public class CollaboratorDeletedV1 : DomainEvent
    {
        public CollaboratorDeletedV1(Id<Collaborator> id, Id<User> userId)
        {
            this.Id = id;
            this.UserId = userId;
        }

        protected CollaboratorDeletedV1()
        {
        }

        public Id<Collaborator> Id { get; protected set; }
        public Id<User> UserId { get; protected set; }
    }
}
