/*
 * Declares a contract that turns a collaborator's display name into an alias string.
 */
namespace TaskManager.Domain.Collaborators;

public interface IBuildCollaboratorAlias
{
    public string FromDisplayName(string displayName);
}
