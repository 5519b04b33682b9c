/*
 * Combines the user view and the virtual-collaborator view of a collaborator with the
 * collaborator's own id.
 */
using TaskManager.Common;

namespace TaskManager.Domain.Collaborators.Providers;

public interface ICollaborator : IProvideCollaboratorUser, IProvideVirtualCollaboratorData
{
    public Id<Collaborator> Id { get; }
}
