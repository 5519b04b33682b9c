/*
 * Obsolete command naming a collaborator user and a language; its handler does nothing.
 */
using System;
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Collaborators
{
    [Obsolete("Left for backward compatibility")]
    public class InviteAssignee : Command
    {
        public Id<User> CollaboratorUserId { get; set; }

        public string Language { get; set; }
    }
}
