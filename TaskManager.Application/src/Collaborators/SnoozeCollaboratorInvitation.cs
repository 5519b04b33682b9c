/*
 * Command asking to snooze the invitation proposal for a given collaborator user.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Collaborators
{
    public class SnoozeCollaboratorInvitation : Command
    {
        public Id<User> CollaboratorUserId { get; set; }
    }
}
