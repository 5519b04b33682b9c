/*
 * Read-only view of a collaborator's display name alongside its alias and short form.
 */
namespace TaskManager.Domain.Collaborators;

public interface ICollaboratorDisplayName
{
    public string DisplayName { get; }
    public string Alias { get; }
    public string ShortName { get; }
}
