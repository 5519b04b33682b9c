/*
 * Capability interface whose only member is the acting user's id, for changing a collaborator's
 * email.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.Collaborators;

public interface ICanChangeCollaboratorEmail
{
    public Id<User> UserId { get; }
}
