/*
 * Reports whether a collaborator is virtual and whether it was converted, and gives the real
 * collaborator's id.
 */
using TaskManager.Common;

namespace TaskManager.Domain.Collaborators.Providers;

public interface IProvideVirtualCollaboratorData
{
    bool IsVirtualUser { get; }
    Id<Collaborator> RealCollaboratorId { get; }
    bool HasBeenConvertedToReal { get; }
}
