using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.Collaborators;

/// <summary>
/// Attempt to convert a collaborator into another user (e.g. an existing user),
/// but the heirarchy of aliased accounts is not correct.
///
/// e.g.  UserId 5 has an alias of 5, but the argument (UserId 7) has an alias of 8.
/// </summary>
public class AliasedCollaboratorMismatch : InvalidObjectState
{
    /// <summary>
    /// Only the id and alias appear in the message; nothing else about the accounts is recorded.
    /// </summary>
    public AliasedCollaboratorMismatch(Id<User> userId, string alias) 
        : base($"Alias {alias} is not assigned to collaborator id {userId}")
    {
    }
}
