/*
 * Command data for creating a collaborator for a user. The handler generates a collaborator id
 * when none is specified, and selects an avatar variant when both avatar fields are null.
 */
using System.Collections.Generic;
using TaskManager.Common;
using TaskManager.Domain.Collaborators;
using TaskManager.Domain.Users.Avatars;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Collaborators
{
    public class CreateCollaborator : Command
    {
        public Id<Collaborator> CollaboratorId { get; set; }

        public Id<Domain.Users.User> UserId { get; set; }

        public string DisplayName { get; set; }

        public string OriginalDisplayName { get; set; }

        public string Email { get; set; }
        
        public IEnumerable<string> AdditionalEmails { get; set; }

        public string AvatarPath { get; set; }

        public string AvatarVariant { get; set; }
    }
}
