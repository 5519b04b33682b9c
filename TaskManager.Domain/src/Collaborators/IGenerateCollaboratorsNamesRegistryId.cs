/*
 * Produces the id of a collaborator names registry from its owner's user id.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.Collaborators;

public interface IGenerateCollaboratorsNamesRegistryId
{
    public Id<CollaboratorsNamesRegistry> GenerateForUser(Id<User> ownerUserId);
}
