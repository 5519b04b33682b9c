/*
 * Command data for editing a collaborator's display name, alias, main email and additional emails;
 * the handler needs AdditionalEmails to be non-null.
 */
using System.Collections.Generic;
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Collaborators
{
    public class UpdateCollaborator : Command
    {
        public Id<User> OwnerUserId { get; set; }

        public Id<User> UserId { get; set; }

        public string DisplayName { get; set; }

        public string Alias { get; set; }

        public string Email { get; set; }
        
        public IEnumerable<string> AdditionalEmails { get; set; }
    }
}
