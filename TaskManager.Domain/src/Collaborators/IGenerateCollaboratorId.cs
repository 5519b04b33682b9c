/*
 * Extends the entity-identifier contract to produce a collaborator id from a user id.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.Collaborators;

public interface IGenerateCollaboratorId : IGenerateEntityIdentifier
{
    public Id<Collaborator> GenerateFor(Id<User> userId);
}
