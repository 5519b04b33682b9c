/*
 * Command asking to invite the collaborator of a given user, in a given language.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Collaborators
{
    public class InviteCollaborator : Command
    {
        public Id<User> CollaboratorUserId { get; set; }

        public string Language { get; set; }
    }
}
