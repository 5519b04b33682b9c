/*
 * Command mapping user ids to names, used to seed the collaborators names registry.
 */
using System.Collections.Generic;
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Collaborators
{
    public class InitializeCollaboratorsNamesRegistry : Command
    {
        public IDictionary<Id<User>, string> CollaboratorsNames { get; set; }
    }
}
