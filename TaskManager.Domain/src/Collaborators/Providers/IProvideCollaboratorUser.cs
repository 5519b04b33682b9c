/*
 * Exposes the id of the user a collaborator belongs to.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.Collaborators.Providers;

public interface IProvideCollaboratorUser
{
    public Id<User> UserId { get; }
}
