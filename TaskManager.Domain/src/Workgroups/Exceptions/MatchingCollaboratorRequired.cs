/*
 * Thrown by ReplaceVirtualMember when the virtual collaborator's RealCollaboratorId differs from
 * the given collaborator's id; the message puts the real id first.
 */
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Domain.Collaborators;

namespace TaskManager.Domain.Workgroups.Exceptions;

public class MatchingCollaboratorRequired : InvalidOperation
{
    public MatchingCollaboratorRequired(Id<Collaborator> virtualCollaboratorId, Id<Collaborator> realCollaboratorId)
        : base($"Collaborator {realCollaboratorId} doen't match virtual collaborator {virtualCollaboratorId} real collaborator")
    {
    }
}
