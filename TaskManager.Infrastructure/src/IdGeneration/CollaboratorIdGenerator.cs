/*
 * Builds collaborator ids scoped to the owner's profile, deriving each one from the collaborated
 * user's id through the base class's user-owned id builder.
 */
using TaskManager.Common;
using TaskManager.Domain.Collaborators;
using TaskManager.Application;
using TaskManager.Domain.Users;

namespace TaskManager.Infrastructure.IdGeneration
{
  public class CollaboratorIdGenerator: UserScopedIdGenerator, IGenerateCollaboratorId
  {
    public CollaboratorIdGenerator(UserProfile owner) : base(owner)
    {
    }

    public Id<Collaborator> GenerateFor(Id<User> userId)
    {
      // Passes the raw user value, so the same user under the same owner always yields the same
      // collaborator id.
      return BuildUserOwnedId<Collaborator>(userId.Value);
    }
  }
}
