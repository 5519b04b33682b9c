/*
 * Derives the single collaborators-names-registry id for a user by appending a fixed suffix to
 * that user's id.
 */
using TaskManager.Domain.Collaborators;
using TaskManager.Common;
using TaskManager.Domain.Users;

namespace TaskManager.Infrastructure.IdGeneration
{
  public class CollaboratorsNamesRegistryIdGenerator: IGenerateCollaboratorsNamesRegistryId
  {
    public Id<CollaboratorsNamesRegistry> GenerateForUser(Id<User> ownerUserId)
    {
      // Interpolates the Id<User> itself rather than its Value, so the prefix is whatever that
      // type's string form produces.
      return new($"{ownerUserId}:cdnr");
    }
  }
}
