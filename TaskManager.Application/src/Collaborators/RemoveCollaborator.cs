/*
 * Command naming, by collaborator id, the collaborator to mark as removed.
 */
using TaskManager.Common;
using TaskManager.Domain.Collaborators;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Collaborators
{
    public class RemoveCollaborator : Command
    {
        public Id<Collaborator> CollaboratorId { get; set; }
    }
}
